/// <summary>
/// A tooltip shown while an item is held; dragging the item farther than dragHideDistanceThreshold
/// (scaled by LeanTouch.ScalingFactor) hides it with StopHold.
/// </summary>
public interface ITooltip
{
	float dragHideDistanceThreshold { get; }

	void StopHold();
}
