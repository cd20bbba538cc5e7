using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Slides a UI panel between its shown and hidden anchored positions, then raises onShow or onHide
/// and calls the caller's callback.
/// </summary>
public class UIElementSlider : MonoBehaviour
{
	[SerializeField] Vector2 m_ShownPosition;
	[SerializeField] Vector2 m_HiddenPosition;
	[SerializeField] float m_Duration = 0.3f;

	public event Action onShow = delegate { };
	public event Action onHide = delegate { };

	Tweener m_Tween;

	public void Show(bool show, bool animate = true, Action onComplete = null)
	{
		if (null != m_Tween)
		{
			m_Tween.Kill();
			m_Tween = null;
		}

		var rectTransform = GetComponent<RectTransform>();
		Vector2 target = show ? m_ShownPosition : m_HiddenPosition;

		if (!animate || null == rectTransform)
		{
			if (rectTransform)
				rectTransform.anchoredPosition = target;
			Finish(show, onComplete);
			return;
		}

		m_Tween = rectTransform.DOAnchorPos(target, m_Duration).OnComplete(() => {
			m_Tween = null;
			Finish(show, onComplete);
		});
	}

	void Finish(bool shown, Action onComplete)
	{
		if (shown)
			onShow();
		else
			onHide();

		if (null != onComplete)
			onComplete();
	}
}
