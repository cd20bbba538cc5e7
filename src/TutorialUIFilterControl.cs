using UnityEngine;

/// <summary>
/// On a UI control the tutorial can single out: currentTargetName names the control the tutorial
/// lets through; an empty name lets every control through.
/// </summary>
public class TutorialUIFilterControl : MonoBehaviour
{
	public static string currentTargetName = string.Empty;
}
