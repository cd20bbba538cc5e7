using UnityEngine;

/// <summary>
/// Base of a touch manager that owns the gestures between StartHandlingTouches and
/// StopHandlingTouches; subclasses override what they handle.
/// </summary>
public abstract class AbstractTouchManager : MonoBehaviour, TouchManager
{
	protected bool isProcessingTouches = false;

	public virtual string GetName()
	{
		return gameObject.name;
	}

	public virtual bool IsActive()
	{
		return isProcessingTouches;
	}

	public virtual void StartHandlingTouches()
	{
		isProcessingTouches = true;
	}

	public virtual void StopHandlingTouches()
	{
		isProcessingTouches = false;
	}

	public virtual void TouchUpdate()
	{
	}

	public virtual void TouchLateUpdate()
	{
	}

	public virtual void onFingerDown(Lean.LeanFinger finger)
	{
	}

	public virtual void onFingerUp(Lean.LeanFinger finger)
	{
	}
}
