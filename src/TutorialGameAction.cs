using WelnoBex;
using System;
using UnityEngine;

/// <summary>
/// Runs its scripted action once, on Start. The next step is activated and listening before the
/// action runs, so an event raised by the action itself can be caught.
/// </summary>
public class TutorialGameAction : MonoBehaviour
{
	public enum Type
	{
		VisitNPC = 0,
		VisitPlayer = 1,
		ForceRoomUnlockable = 2,
		FreeSpeedup = 3,

		Max
	}
	
	public Type type;
	public TutorialEventHandler nextEvent;

	// Params
	public bool boolParam;
	public string targetName;

	void Start()
	{
		DoAction();
	}

	private void DoAction()
	{
		if(null!=nextEvent)
		{
			nextEvent.gameObject.SetActive(true);
			nextEvent.Listen();
		}

		switch(type)
		{
			case Type.VisitNPC:
				//After npc visit, an actor might be overlayed on background
				//This will break gesture in room view mode, so we need to force the gesture to work properly
				HintSystem.overrideInteractionControls = true;
				// boolParam selects whether the visit plays a transition.
				TutorialGameActions.VisitNPCHotel(boolParam);
				break;
			
			case Type.VisitPlayer:
				//After npc visit, an actor might be overlayed on background
				//This will break gesture in room view mode, so we need to force the gesture to work properly
				HintSystem.overrideInteractionControls = true;
				TutorialGameActions.VisitPlayerHotel(boolParam);
				break;
			
			case Type.ForceRoomUnlockable:
				TutorialGameActions.ForceRoomUnlockable(targetName);
				break;
			
			case Type.FreeSpeedup:
				// Here boolParam switches free speedups on or off, not a transition.
				ProgressionModel.Instance.freeSpeedup = boolParam;
				break;

			default:
				break;
		}
	}
}
