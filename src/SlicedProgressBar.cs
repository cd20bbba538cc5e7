using UnityEngine;

/// <summary>
/// A bar whose fill rect (a sliced image, so its ends keep their shape) stretches from the left
/// edge to the fill fraction of the bar's width.
/// </summary>
public class SlicedProgressBar : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_Fill = null;

	private float m_FillAmount = 0f;

	/// <summary> 0 is empty and 1 full; values outside are clamped, NaN reads as empty. </summary>
	public float fillAmount
	{
		get { return m_FillAmount; }
		set
		{
			m_FillAmount = float.IsNaN(value) ? 0f : Mathf.Clamp01(value);

			if (m_Fill)
			{
				m_Fill.anchorMin = new Vector2(0f, m_Fill.anchorMin.y);
				m_Fill.anchorMax = new Vector2(m_FillAmount, m_Fill.anchorMax.y);
			}
		}
	}
}
