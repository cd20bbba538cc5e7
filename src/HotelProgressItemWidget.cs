/*
 * Shows one milestone slot of the hotel progress bar. SetCompleted toggles its tick icon;
 * SetSelected swaps the frame color and raises or lowers the base. Both return early when
 * Assert.IsNotNull reports a missing reference.
 */
using Grand.Util;
using TransformExtensions;
using UnityEngine;
using UnityEngine.UI;

public class HotelProgressItemWidget : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_BaseTransform = null;
	[SerializeField]
	private Image m_FrameBgImage = null;
	[SerializeField]
	private Color m_FrameBgDefaultColor;
	[SerializeField]
	private Color m_FrameBgSelectedColor;
	[SerializeField]
	private Image m_TickIconImage = null;
	[SerializeField]
	private float m_BaseSelectedHeightOffset = 45.0f;

	public void SetCompleted(bool value)
	{
		if (false == Assert.IsNotNull(m_TickIconImage, "Missing UI component.")) return;

		m_TickIconImage.gameObject.SetActive(value);
	}

	public void SetSelected(bool value)
	{
		if (false == Assert.IsNotNull(m_FrameBgImage, "Missing UI component.")) return;
		if (false == Assert.IsNotNull(m_BaseTransform, "Missing UI component.")) return;

		m_FrameBgImage.color = value ? m_FrameBgSelectedColor : m_FrameBgDefaultColor;

		// Selected raises the base to m_BaseSelectedHeightOffset (45 by default) on anchored Y;
		// deselected returns it to 0.
		float heightOffset = value ? m_BaseSelectedHeightOffset : 0.0f;
		m_BaseTransform.SetAnchoredPositionY(heightOffset);
	}
}
