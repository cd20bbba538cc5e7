using UnityEngine;

/// <summary>
/// On a UI control the tutorial can single out. While currentTargetName is set, only the controls
/// whose targetName matches it are meant to take input; an empty name lets every control through.
/// </summary>
public class TutorialUIFilterControl : MonoBehaviour
{
	public static string currentTargetName = string.Empty;

	public string targetName;

	public bool inputAllowed
	{
		get { return string.IsNullOrEmpty(currentTargetName) || currentTargetName == targetName; }
	}
}
