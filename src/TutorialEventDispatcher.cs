/*
 * Base component that raises its inspector-chosen tutorial event whenever a subclass calls
 * Dispatch.
 */
using UnityEngine;

public class TutorialEventDispatcher : MonoBehaviour
{
	public TutorialEventHandler.TutorialEvent m_EventToDispatch;

	protected virtual void Dispatch()
	{
		TutorialEventHandler.Dispatch( m_EventToDispatch );
	}
}
