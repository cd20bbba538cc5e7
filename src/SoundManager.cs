using UnityEngine;

/// <summary>
/// Plays the game's sound events and takes the settings toggles' sound and music mute.
/// </summary>
public class SoundManager : MonoBehaviour
{
	/// <summary> Stored as ints in serialized fields, so new values go at the end. </summary>
	public enum SoundEvent
	{
		CASH_COLLECTED,
		COIN_COLLECTED,
		COOKS_SELECTED,
		FURNITURE_PLACED,
		GUEST_ROOM_SELECTED,
		LEVEL_UP,
		MYSTERY_BOX_BUTTON,
		MYSTERY_BOX_OPEN,
		ORDER_FILLED,
		POPUP_CLOSED,
		PREMIUM_CURRENCY_SPENT,
		PRODUCTION_COLLECTED,
		PRODUCT_TAPPED,
		SOFT_CURRENCY_SPENT,
		START_UNLOCKING,
		TRANSITION_HOTEL_VIEW,
		TUTORIAL_RESPONSE_CLICKED,
		XP_COLLECTED,
	}

	private static SoundManager s_Instance;

	/// <summary> The scene's sound manager, made on first use when the scene has none. </summary>
	public static SoundManager Instance
	{
		get
		{
			if (null == s_Instance)
			{
				s_Instance = FindObjectOfType<SoundManager>();
			}
			if (null == s_Instance)
			{
				s_Instance = new GameObject("SoundManager").AddComponent<SoundManager>();
			}
			return s_Instance;
		}
	}

	[StaticClean]
	public static void StaticClean()
	{
		s_Instance = null;
	}

	void Awake()
	{
		s_Instance = this;
	}

	/// <summary>
	/// Plays the event's effect. Clips and playback are the engine's audio, which this build has
	/// none of, so nothing is heard either way.
	/// </summary>
	public static void DispatchSoundEvent(SoundEvent soundEvent)
	{
	}

	/// <summary> The sound effects' mute, as the settings toggle last set it. </summary>
	public bool soundMuted { get; private set; }

	/// <summary> The music's mute, as the settings toggle last set it. </summary>
	public bool musicMuted { get; private set; }

	public void MuteSound(bool mute)
	{
		soundMuted = mute;
	}

	public void MuteMusic(bool mute)
	{
		musicMuted = mute;
	}
}
