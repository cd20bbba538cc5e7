using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One unlock-state animation of a room (scaffolding going up, the ready-to-unlock sign...).
/// Play runs it for m_Duration seconds and then raises animationCompleted; Show puts it in its
/// shown pose without playing.
/// </summary>
public class RoomUnlockAnimationManager : MonoBehaviour
{
	[SerializeField] private Animator m_Animator;
	[SerializeField] private float m_Duration = 1f;

	public event Action<RoomUnlockAnimationManager> animationCompleted = delegate { };

	public void Play()
	{
		StopAllCoroutines();

		if (m_Animator)
		{
			m_Animator.enabled = true;
			m_Animator.SetTrigger("play");
		}

		// An inactive object runs no coroutine, so its animation counts as done at once and no
		// listener is left waiting.
		if (!isActiveAndEnabled || 0f >= m_Duration)
		{
			Complete();
			return;
		}

		StartCoroutine(WaitForEnd());
	}

	public void Show()
	{
		gameObject.SetActive(true);

		if (m_Animator)
		{
			m_Animator.enabled = true;
			m_Animator.SetTrigger("show");
		}
	}

	private IEnumerator WaitForEnd()
	{
		yield return new WaitForSeconds(m_Duration);
		Complete();
	}

	private void Complete()
	{
		animationCompleted(this);
	}
}
