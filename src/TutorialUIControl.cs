using UnityEngine;

/// <summary>
/// A tutorial step's UI gate: when enabled, it limits UI input to the controls with its filter key
/// (see TutorialUIFilterControl); an empty key opens the UI again. StaticClean drops the gate, as
/// when the game is reset or the hotel reloaded.
/// </summary>
public class TutorialUIControl : MonoBehaviour
{
	public string filterKey = string.Empty;

	[StaticClean]
	public static void StaticClean()
	{
		TutorialUIFilterControl.currentTargetName = string.Empty;
	}

	private void OnEnable()
	{
		TutorialUIFilterControl.currentTargetName = filterKey ?? string.Empty;
	}
}
