using System;
using UnityEngine;

/// <summary>
/// Touch manager of the build-mills menu. While the menu is open it owns the gestures, so the
/// hotel does not pan; a finger lifted over the world (not over the menu) is the gesture that
/// closes the menu, reported through OnCloseGesture.
/// </summary>
public class BuildMillsTouchManager : AbstractTouchManager
{
	public event Action<BuildMillsTouchManager> OnCloseGesture = (a) => { };

	private Lean.LeanFinger m_Finger;

	/// <summary>
	/// Owns the gestures only while the menu is shown: once it has closed, the camera's return to the
	/// hotel hands them back to the hotel (HotelTouchManager switches only from an inactive manager).
	/// </summary>
	public override bool IsActive()
	{
		BuildMillsMenuWidget menu = GetComponent<BuildMillsMenuWidget>();
		return base.IsActive() && (null == menu || menu.show);
	}

	public override void StopHandlingTouches()
	{
		base.StopHandlingTouches();
		m_Finger = null;
	}

	public override void onFingerDown(Lean.LeanFinger finger)
	{
		// Only the first finger down counts until it lifts.
		if (null != m_Finger)
		{
			return;
		}
		m_Finger = finger;
	}

	public override void onFingerUp(Lean.LeanFinger finger)
	{
		if (finger != m_Finger)
		{
			return;
		}
		m_Finger = null;

		// Touches on the menu itself (dragging a mill out, scrolling) never close it.
		if (!isProcessingTouches || finger.StartedOverGui || finger.IsOverGui)
		{
			return;
		}
		OnCloseGesture(this);
	}
}
