using UnityEngine;

/// <summary>
/// Provides common functionality across different popups.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class BasePopup : MonoBehaviour
{
	public event System.Action OnConfirm = delegate { };
	public event System.Action OnClose = delegate { };

	public SoundManager.SoundEvent slideInSound;

	public RectTransform rectTransform
	{
		get
		{
			if (null == m_RectTransform)
			{
				m_RectTransform = transform as RectTransform;
			}

			return m_RectTransform;
		}
	}

	#region Privates
	private RectTransform m_RectTransform;
	#endregion

	#region Mono Hooks
	/// <summary>
	/// Opens the popup through the Animator's "Open" bool when there is an Animator.
	/// </summary>
	void Start()
	{
		Animator anim = GetComponent<Animator>();

		if (anim)
		{
			anim.SetBool("Open", true);
		}
	}
	#endregion

	#region Assets Hooks
	/// <summary>
	/// Plays a Sound Effect via <see cref="SoundManager"/>.
	/// </summary>
	public void playSound()
	{
		SoundManager.DispatchSoundEvent(this.slideInSound);
	}

	/// <summary>
	/// Assets hook.
	/// </summary>
	public void ClickConfirm()
	{
		// Clears the event before invoking so each subscriber runs at most once, even if the
		// handler clicks again or re-subscribes.
		System.Action OnConfirmRef = OnConfirm;

		OnConfirm = null;
		if (OnConfirmRef != null)
		{
			OnConfirmRef();
		}
	}

	/// <summary>
	/// Assets hook.
	/// </summary>
	public void ClickClose()
	{
		// Same one-shot rule as ClickConfirm: later clicks find no subscribers.
		System.Action OnCloseRef = OnClose;

		OnClose = null;
		if (OnCloseRef != null)
		{
			OnCloseRef();
		}
	}
	#endregion

}
