using UnityEngine;

/// <summary>
/// A world object registered with HotelTouchManager.AddTappable; a tap in the hotel view goes to
/// the first one whose Raycast hits before any room is looked at.
/// </summary>
public interface ITappableGameObject
{
	GameObject gameObject { get; }

	bool Raycast(Ray ray);
	void Tap();
}
