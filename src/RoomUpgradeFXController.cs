/*
 * Chains two room-upgrade animations between two controllers. StartAnimation on the outgoing
 * controller plays the source clip on its own Animator and stores the next controller's Animator.
 * HandlePrevAnimatorCompleted then hides the old object, shows and plays the target clip on the
 * new one, and dispatches the transition sound. HandleNextAnimatorCompleted stops its own Animator
 * and raises the completion event.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RoomUpgradeFXController : MonoBehaviour
{
	/// <summary>
	/// The empty delegate lets the event be raised without a null check.
	/// </summary>
	public event Action<RoomUpgradeFXController> OnUpgradeFXCompleted = delegate { };
	[SerializeField] private SoundManager.SoundEvent m_StartSoundType;
	[SerializeField] private SoundManager.SoundEvent m_TransitionSoundType;

	private Animator m_PrevAnimator;
	private Animator m_NextAnimator;

	public void HandlePrevAnimatorCompleted()
	{
		if (null == m_PrevAnimator || null == m_NextAnimator) {
			return;
		}

		m_PrevAnimator.gameObject.SetActive(false);
		m_NextAnimator.gameObject.SetActive(true);

		m_PrevAnimator.enabled = false;
		m_NextAnimator.enabled = true;
		m_NextAnimator.Play( "room_upgrade_target" );

		SoundManager.DispatchSoundEvent( m_TransitionSoundType );
	}

	public void HandleNextAnimatorCompleted()
	{
		// Fetches this object's own Animator again rather than relying on a stored one.
		m_NextAnimator = GetComponent<Animator>();
        m_NextAnimator.enabled = false;

		OnUpgradeFXCompleted(this);
	}

	public bool StartAnimation( RoomUpgradeFXController next )
	{
        m_PrevAnimator = GetComponent<Animator>();
		m_NextAnimator = next.GetComponent<Animator>();

        // Returns false without playing a clip or sound when either object lacks an Animator.
        if (null == m_PrevAnimator || null == m_NextAnimator) {
			return false;
		}

		m_PrevAnimator.enabled = true;
		m_PrevAnimator.Play( "room_upgrade_source" );
		SoundManager.DispatchSoundEvent( m_StartSoundType );
		return true;
	}
}
