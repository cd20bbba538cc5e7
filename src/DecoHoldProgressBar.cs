/*
 * Shows a radial or filled bar at a screen point and fills it while a hold on a deco object
 * continues, then reports completion once. Show stores the controller, positions the anchor,
 * resets the fill and starts a countdown from m_HoldDurationSeconds. Update converts the remaining
 * time into fill progress each frame. When the time runs out, the OnCompleted subscribers are
 * called once with the stored controller. Hide deactivates the bar and clears the countdown, and a
 * later Show starts a fresh hold.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class DecoHoldProgressBar : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_AnchorTransform = null;
	[SerializeField]
	private Image m_ProgressBarImage = null;

	public event Action<IDecoController> OnCompleted;

	/// <summary>
	/// Remaining hold time, counted down from m_HoldDurationSeconds to zero or below.
	/// </summary>
	private float m_HoldTimeSeconds = 0.0f;
	private bool m_Holding = false;
	private IDecoController m_DecoController;

	[SerializeField]
	private float m_HoldDurationSeconds = 2.0f;

	public void Show(IDecoController decoController, Vector3 screenPosition)
	{
		m_DecoController = decoController;
		m_AnchorTransform.position = screenPosition;
		gameObject.SetActive(true);
		SetProgress(0.0f);
		DoHoldBegan();
	}

	public void Hide()
	{
		gameObject.SetActive(false);

		m_HoldTimeSeconds = 0.0f;
		m_Holding = false;
	}

	void SetProgress(float value)
	{
		m_ProgressBarImage.fillAmount = value;
	}

	/// <summary>
	/// Without a controller the countdown never starts, so Update returns early and OnCompleted
	/// never fires.
	/// </summary>
	void DoHoldBegan()
	{
		if (m_DecoController == null)
		{
			return;
		}

		m_HoldTimeSeconds = m_HoldDurationSeconds;
		m_Holding = true;
	}

	/// <summary>
	/// The handler list is cleared before it is invoked, so each subscriber runs once per
	/// subscription and must subscribe again for the next hold.
	/// </summary>
	void DoOneShotCallback()
	{
		if (OnCompleted == null)
		{
			return;
		}

		var callback = OnCompleted;
		OnCompleted = null;
		callback(m_DecoController);
	}

	void Update()
	{
		if (m_DecoController == null || !m_Holding)
		{
			return;
		}

		// A duration of zero sets the remaining time to 0, so this test fails and completion never
		// fires.
		if (0.0f < m_HoldTimeSeconds)
		{
			// Example with a 2 s duration and 1.5 s left: 1 - 1.5 / 2 = 0.25 fill.
			float progress = 1.0f - (m_HoldTimeSeconds / m_HoldDurationSeconds);
			SetProgress(progress);
			// Fill is set before subtracting, so it shows the value from the start of this frame.
			m_HoldTimeSeconds -= Time.deltaTime;

			if (0.0f >= m_HoldTimeSeconds)
			{
				DoOneShotCallback();
			}
		}
	}
}
