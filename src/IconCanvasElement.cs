using UnityEngine;

/// <summary>
/// An icon on ResourceIconsManager's overlay canvas that follows a point in the world: each frame
/// it is placed over GetAnchorPosition() and scaled with the camera zoom times GetScaleMultiplier().
/// </summary>
public interface IconCanvasElement
{
	Vector3 GetAnchorPosition();
	Transform GetTransform();
	float GetScaleMultiplier();
}
