using System;
using UnityEngine;

/// <summary>
/// Sits beside an Animator; its clips call TriggerEvent(id) as animation events, and listeners get
/// the id (for instance the end of the guest checkout clip, or a prop box opening).
/// </summary>
public class AnimEventsController : MonoBehaviour
{
	public event Action<AnimEventsController, int> OnEventTriggered = (sender, eventId) => { };

	/// <summary> Called by an animation event with its int parameter. </summary>
	public void TriggerEvent(int eventId)
	{
		OnEventTriggered(this, eventId);
	}
}
