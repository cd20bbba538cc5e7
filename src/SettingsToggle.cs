/*
 * Wires the toggle in Start so that each change swaps onState and offState, mutes or unmutes sound
 * or music by type, stores 1 or 0 under the matching PlayerPrefs key, reports it with the current
 * level, and saves prefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsToggle : MonoBehaviour {
    public Toggle toggle;
    public ToggleType type;
    public GameObject onState;
    public GameObject offState;

    public enum ToggleType {
        SOUND = 0,
        /// <summary>
        /// SOUNDEFFECT shares the value 0 with SOUND, so a toggle set to it takes the SOUND branch
        /// and the SoundToggle key.
        /// </summary>
        SOUNDEFFECT = SOUND,
        MUSIC = 1,
    }

    public SettingsToggle() : base() {}

    void Start()
    {
		toggle.onValueChanged.AddListener( ( on ) =>
        {

            onState.SetActive( on );
            offState.SetActive( !on );
            var onValue = on?1:0;
            switch( type )
			{
                case ToggleType.SOUND:
                    SoundManager.Instance.MuteSound( !on );
                    PlayerPrefs.SetInt( "SoundToggle", onValue );
                    GameTracker.TrackSoundToggle( ProgressionModel.Instance.currentLevel, onValue, "sound effects" );
                    break;

                case ToggleType.MUSIC:
                    SoundManager.Instance.MuteMusic( !on );
                    PlayerPrefs.SetInt( "MusicToggle", onValue );
                    GameTracker.TrackSoundToggle( ProgressionModel.Instance.currentLevel, onValue, "music" );
                    break;
			}

			PlayerPrefs.Save();

		} );
    }
    
}
