using UnityEngine;

/// <summary>
/// A dialogue screen of the first-time tutorial. OpenScreen shows it; the player closes it (Close,
/// wired to its button). Closing goes on to nextEvent, or ends the tutorial sequence when it is the
/// last step; a screen shown again by RewindDialogue instead hands control back to the step that
/// asked for the rewind (s_ResumeRewindTargetEvent). A screen that belongs to a waiting step
/// (its eventDialogue) has neither, and only closes.
/// </summary>
public class TutorialController : MonoBehaviour
{
	public static TutorialController mostRecentDialogue;
	public static TutorialEventHandler s_ResumeRewindTargetEvent;

	public TutorialEventHandler nextEvent = null;
	public bool isLastStep = false;

	private bool m_IsRewinding = false;

	[StaticClean]
	public static void StaticClean()
	{
		mostRecentDialogue = null;
		s_ResumeRewindTargetEvent = null;
	}

	public void OpenScreen(Animator animator)
	{
		gameObject.SetActive(true);
		if (null != animator)
		{
			animator.SetTrigger("open");
		}
		mostRecentDialogue = this;
	}

	/// <summary>
	/// Shows this dialogue again, after the player tried something the tutorial does not allow yet.
	/// </summary>
	public void RewindDialogue()
	{
		m_IsRewinding = true;
		OpenScreen(GetComponent<Animator>());
	}

	public void Close()
	{
		Animator animator = GetComponent<Animator>();
		if (null != animator)
		{
			animator.SetTrigger("close");
		}
		gameObject.SetActive(false);

		if (m_IsRewinding)
		{
			m_IsRewinding = false;
			TutorialEventHandler resumeTarget = s_ResumeRewindTargetEvent;
			s_ResumeRewindTargetEvent = null;
			// Listen passes straight on if the awaited event came during the rewind.
			if (null != resumeTarget)
			{
				resumeTarget.Listen();
			}
			return;
		}

		if (null != nextEvent)
		{
			nextEvent.Listen();
			nextEvent.gameObject.SetActive(true);
		}
		else if (isLastStep)
		{
			HintSystem.EndTutorialSequence();
		}
	}
}
