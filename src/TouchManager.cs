/// <summary>
/// One handler of the hotel's touches (the hotel view, a room, a mill, the build-mills menu).
/// HotelTouchManager finds it on the touched object with GetComponent&lt;TouchManager&gt;() and
/// forwards the fingers and the frame updates to the one that is current.
/// </summary>
public interface TouchManager
{
	string GetName();

	/// <summary> True while this manager owns the gestures; the hotel's own drag, pinch and swipe then stand aside. </summary>
	bool IsActive();

	void StartHandlingTouches();
	void StopHandlingTouches();

	void TouchUpdate();
	void TouchLateUpdate();

	void onFingerDown(Lean.LeanFinger finger);
	void onFingerUp(Lean.LeanFinger finger);
}
