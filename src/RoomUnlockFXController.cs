/*
 * Runs a room-unlock effect by enabling its Animator, then raises OnUnlockFXCompleted when
 * HandleAnimationCompleted is called, or at once if no Animator is set.
 */
using System;
using UnityEngine;

public class RoomUnlockFXController : MonoBehaviour
{
	[SerializeField] private Animator m_Animator;

	public event Action<RoomUnlockFXController> OnUnlockFXCompleted = delegate { };

	public void StartAnimation ()
	{
		if ( null == m_Animator ) {
			OnUnlockFXCompleted( this );
			return;
		}

		m_Animator.enabled = true;
	}

	public void HandleAnimationCompleted ()
	{
		if (m_Animator)
            m_Animator.enabled = false;
		
		OnUnlockFXCompleted (this);
	}
}
