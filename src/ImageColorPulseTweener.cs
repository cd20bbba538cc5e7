using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Pulses an image's colour back and forth between two colours until stopped; stopping gives the
/// image back the colour it had before the pulse.
/// </summary>
public class ImageColorPulseTweener : MonoBehaviour
{
	[SerializeField]
	private float m_Duration = 0.5f;

	private Tween m_Tween = null;
	private Image m_Target = null;
	private Color m_OriginalColor;
	private Color m_From;
	private Color m_To;

	private void OnDisable()
	{
		StopTween();
	}

	/// <summary>
	/// Starting again with the same image and colours keeps the running pulse.
	/// </summary>
	public void StartTween(Image target, Color from, Color to)
	{
		if (null == target)
		{
			return;
		}

		if (null != m_Tween && target == m_Target && from == m_From && to == m_To)
		{
			return;
		}

		StopTween();

		m_Target = target;
		m_OriginalColor = target.color;
		m_From = from;
		m_To = to;

		target.color = from;
		m_Tween = target.DOColor(to, m_Duration).SetLoops(-1, LoopType.Yoyo);
	}

	public void StopTween()
	{
		if (null != m_Tween)
		{
			m_Tween.Kill(false);
			m_Tween = null;
		}

		if (m_Target)
		{
			m_Target.color = m_OriginalColor;
			m_Target = null;
		}
	}
}
