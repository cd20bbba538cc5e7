using UnityEngine;

/// <summary>
/// Marks a place the tutorial and the hints can point the camera at, found by targetName.
/// </summary>
public class TutorialCameraTarget : MonoBehaviour
{
	public string targetName;
}
