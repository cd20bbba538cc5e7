/*
 * Fills the settings popup: it shows the build version, sets the sound and music toggles from
 * saved preferences, and tracks opening, closing and survey taps. A startup coroutine polls for
 * the core user id and appends it to the same label.
 */
using ValleMex;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingsPopup : MonoBehaviour
{
    [SerializeField]
    private TMP_Text m_Text;

    private long m_CoreUserId;
    private string m_Version = string.Empty;
	/// <summary>
	/// Waits one second before each fetch and keeps polling until a non-zero id arrives, adding
	/// each fetched value to the label text.
	/// </summary>
	private IEnumerator Start()
    {
        while(m_CoreUserId == 0)
        {
            yield return new WaitForSeconds(1);
            m_CoreUserId = ValleMex.ValleMex.GetCoreUserId();
            m_Text.text += m_CoreUserId.ToString();
        }
    }
    public  void onShow()
    {
        // The last argument is the tracked action: 1 when the popup is shown, 2 when it is closed.
        GameTracker.TrackSettings(ProgressionModel.Instance.currentLevel, 1);
        SettingsToggle[] toggles = GetComponentsInChildren<SettingsToggle>();
        TextAsset versionFile = Resources.Load<TextAsset>("version");
        m_Version = versionFile.text;
        m_Text.text = m_Version;
        // Starts as true and is reassigned only for sound and music toggles, so a toggle of any
        // other type takes the state left by the one before it.
        bool toogleState = true;
        foreach (var toggle in toggles)
        {
            switch (toggle.type)
            {
                case SettingsToggle.ToggleType.SOUNDEFFECT:
                    // A missing key counts as 1, so sound and music start switched on.
                    toogleState = PlayerPrefs.GetInt("SoundToggle", 1) == 1;
                    break;
                case SettingsToggle.ToggleType.MUSIC:
                    toogleState = PlayerPrefs.GetInt("MusicToggle", 1) == 1;
                    break;
            }

            // The on and off objects and the Toggle's isOn are set together, so they start out
            // matching.
            toggle.onState.SetActive(toogleState);
            toggle.offState.SetActive(!toogleState);
            toggle.toggle.isOn = toogleState;
       }
    }
    public void onCloseClicked()
    {
        GameTracker.TrackSettings(ProgressionModel.Instance.currentLevel, 2);
        PopUpController.Instance.DismissPopup(true);
    }
    public void onSurveyClicked()
    {
        // Application.OpenURL does not wait for the player, so both feedback events are sent
        // during the same call.
        GameTracker.TrackFeedback(ProgressionModel.Instance.currentLevel, "android_redirect");
        Application.OpenURL("https://www.surveymonkey.com/r/8SW63P2");
        GameTracker.TrackFeedback(ProgressionModel.Instance.currentLevel, "android_return");
    }
}
