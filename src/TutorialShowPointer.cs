using UnityEngine;

/// <summary>
/// Points the UI hand at a TutorialUIHintTarget for the step it sits on. Show() shows the last
/// target again if it is hidden; Reset() hides it, so a following Show() replays the pointer.
/// </summary>
public class TutorialShowPointer : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_Offset;

	[SerializeField]
	private FlipDir m_Flip = FlipDir.Auto;

	private TutorialUIHintTarget m_Target;
	private bool m_Shown;

	public void Show(TutorialUIHintTarget target)
	{
		if (target != m_Target)
		{
			m_Target = target;
			m_Shown = false;
		}
		Show();
	}

	public void Show()
	{
		if (null == m_Target || m_Shown)
		{
			return;
		}

		RectTransform rectTransform = m_Target.transform as RectTransform;
		if (null != rectTransform)
		{
			TutorialGameActions.ShowHandPointerUI(rectTransform, m_Offset, m_Flip, false);
		}
		else
		{
			TutorialGameActions.ShowHandPointerUI(m_Target.transform, m_Offset, m_Flip, false);
		}
		m_Shown = true;
	}

	public void Reset()
	{
		if (m_Shown)
		{
			TutorialGameActions.HideHandPointerUI(true);
		}
		m_Shown = false;
	}

	private void OnDisable()
	{
		Reset();
	}
}
