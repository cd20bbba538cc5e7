using UnityEngine;

/// <summary>
/// Zoom camera pose for one room, placed under the room anchor: the camera sits zoomLevel in front
/// of the room and zoomHeight above it, tilted by zoomAngle degrees.
/// </summary>
public class CameraConfiguration : MonoBehaviour
{
	public float zoomLevel = 10f;
	public float zoomHeight = 2f;
	public float zoomAngle = 10f;

	/// <summary> When set, zoomTransitionTime replaces the hotel camera's default transition time. </summary>
	public bool overridesDefaultTransitionTime;
	public float zoomTransitionTime = 0.5f;
}
