using UnityEngine;
using TMPro;

/// <summary>
/// Shows the time left of a PersistentTimer as text, updated every frame; empty without a timer.
/// </summary>
public class TimerDisplay : MonoBehaviour
{
	[SerializeField] TMP_Text m_Text;

	PersistentTimer m_Timer;

	public PersistentTimer timer
	{
		get { return m_Timer; }
		set
		{
			m_Timer = value;
			UpdateText();
		}
	}

	/// <summary> A timer is set and counting down. </summary>
	public bool Active
	{
		get { return null != m_Timer && m_Timer.isRunning; }
	}

	void Update()
	{
		UpdateText();
	}

	void UpdateText()
	{
		if (null == m_Text)
			return;

		m_Text.text = (null == m_Timer) ? string.Empty : TimeFormatter.GetMostSignificantValuesFromRawTime(Mathf.CeilToInt(m_Timer.timeLeft));
	}
}
