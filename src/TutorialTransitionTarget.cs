using UnityEngine;

/// <summary>
/// Marks an object (a room, a mill...) the player may enter while a tutorial transition key is
/// set: HotelTouchManager lets a tap through only when one of the object's targets has that key
/// as targetName. An object may carry several.
/// </summary>
public class TutorialTransitionTarget : MonoBehaviour
{
	public string targetName;
}
