/*
 * Runs a tutorial as a chain of handler components, each waiting for one TutorialEvent. The static
 * Dispatch broadcasts an event to every handler that has subscribed through Listen. Listen opens
 * the handler's optional dialogue, subscribes it and appends an asterisk to its object name. When
 * the awaited event arrives, HandleEvent unsubscribes the handler and calls advanceToNext.
 * advanceToNext deactivates the handler and starts the next event, screen or camera move. If
 * TRANSITION_NOT_ALLOWED arrives while no dialogue is set, the most recent dialogue is rewound,
 * and flowState later lets Listen pass straight through that step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelnoBex;

public class TutorialEventHandler : MonoBehaviour {
	public enum TutorialEvent {
		TRANSITIONED_TO_ROOM = 0,
		FURNITURE_PLACED = 1,
		ORDERED_FILLED = 2,
		VILLAGE_ORDER_READY = 3,
		VILLAGE_ORDER_COLLECTED = 4,
		GEMS_USED = 5,
		FURNITURE_BOUGHT = 6,
		TRANSITIONED_TO_VILLAGE = 7,
		POPUP_DISMISSED = 8,
		LEVELLED_UP = 9,
		ENTERED_PREP_KITCHEN = 10,
		EXITED_PREP_KITCHEN = 11,
		ROOM_UNLOCKED = 12,
		TRANSITION_NOT_ALLOWED = 13,
		EXITED_GUEST_ROOM = 14,
		VILLAGE_ORDER_STARTED = 15,
		PREP_KITCHEN_ORDER_STARTED = 16,
		EXITED_SHOP = 17,
		EXITED_KITCHEN = 18,
		ROOM_UNLOCK_STARTED = 19,
		CASH_COLLECTED = 20,
		TELEGRAM_OPENED = 21,
		TELEGRAM_ACCEPTED = 22,
		TELEGRAM_REJECTED = 23,
		CAMERA_PAN_FINISHED = 24,
		PRODUCT_SLOT_SPEEDUP = 25,
		ROOM_REACHED_2_STARS = 26,
		UNLOCK_MILLS_POPUP_SHOWED = 27,
		TRANSITIONED_TO_HOTEL = 28,
		ORDER_DESC_SHOWED = 29,
		GUESTROOM_RESERVED = 30,
		GUEST_CHECKEDIN = 31,
		UPGRADE_GUESTROOM_POPUP_SHOWED = 32,
		ROOM_UPGRADED = 33,
		GUESTROOM_UNLOCKED = 34,
		VISITED_NPC = 35,
		VISITED_PLAYER = 36,
		UPGRADED_HOTEL_FIRSTFLOOR = 37,
		ITEM_DRAG_START = 38,
		ITEM_DRAG_END = 39,
		BUILD_MILL_BUTTON_CLICKED = 40,
		ROOM_READY_TO_UNLOCK = 41,
		PREP_KITCHEN_ORDER_COMPLETED = 42,
		ROOM_PLACED_X_DECOS = 43,
		ROOM_GET_X_RATING = 44,
		HOTEL_STAR_UP = 45,
		GUESTROOM_SELECTED = 46,
		TELEGRAM_ARRIVED = 47,
		BONUS_REWARD_COMPLETED = 48,
		GUEST_CHECKOUT_BEGAN = 49,
		GUEST_CHECKOUT_COMPLETED = 50,
		GUEST_CHECKOUT_POPUP_SHOWED = 51,
		FIRST_DECO_BOXES_DROPPED = 52,
		FIRST_DECO_BOXES_TOUCHED = 53,
		FIRST_DECO_BOXES_OPENED = 54,
		DECO_PLACED_NOT_CONFIRMED = 55,
		DECO_PLACED_CONFIRMED = 56,
		GUEST_ENTERS_ROOM = 57,
		HOTEL_PROGRESS_POPUP_OPENED = 58,
		HOTEL_PROGRESS_POPUP_ANIMATION_COMPLETED = 59,
		HOTEL_PROGRESS_POPUP_EDIT_NAME_START = 60,
		HOTEL_PROGRESS_POPUP_EDIT_NAME_END = 61,
		ROOMSERVICE_VIEW_SLIDED_IN = 62,
		ROOMSERVICE_VIEW_SLIDED_OUT = 63,
		CONCIERGE_BOOK_OPENED = 64,
		CONCIERGE_BOOK_SECTION_EMPTY = 65,
		CONCIERGE_BOOK_SECTION_FULL = 66,
		ROOMSERVICE_STARTED = 67,
		ROOMSERVICE_DELIVERED = 68,
		PRODUCT_SLOT_COLLECT_NOT_ALLOWED = 69,
		PRODUCT_SLOT_START_NOT_ALLOWED = 70,
		HINTBUTTON_APPEARED = 71,
		HINTSYSTEM_STARTED = 72,
		HINTSYSTEM_COMPLETED = 73,
		TELEGRAM_PREV_OR_NEXT = 74,
		HOTEL_STAR_METER_SLIDEOUT = 75,
		/// <summary>
		/// Values jump to 1000 here, so the enum is not contiguous; MAX is 1005 and is not a count
		/// of the members.
		/// </summary>
		BUILDING_PERMIT_ISSUED = 1000,
		EXPAND_HOTEL_POPUP_SHOWN = 1001,
		OVERVIEW_SCREEN_SHOWN = 1002,
		OVERVIEW_GUEST_STAY_DURATION_SHOWN = 1003,
		NEWSPAPER_ANIMATION_COMPLETED = 1004,
		MAX = 1005,
		/// <summary>
		/// When a handler listens for this value and has no next step, advanceToNext does not call
		/// HintSystem.EndTutorialSequence.
		/// </summary>
		USE_MULTI_EVENT = 32767,
	}

	public bool checkpoint = false;
	public TutorialController eventDialogue = null;

	[SerializeField]
	private bool listenOnEnable;
	private enum FlowState {
		PLAY,
		IN_REWIND,
		FAST_FORWARD
	}
	/// <summary>
	/// Starts in PLAY. A rewind triggered by TRANSITION_NOT_ALLOWED sets it to IN_REWIND, and it
	/// becomes FAST_FORWARD if the awaited event arrives during that rewind. Listen resets it to
	/// PLAY only when it is not FAST_FORWARD.
	/// </summary>
	private FlowState flowState = FlowState.PLAY;

	/// <summary>
	/// Starts as an empty lambda, so it is not null until StaticClean clears it; Dispatch still
	/// checks for null.
	/// </summary>
	public static event Action<TutorialEvent> eventDispatched = a => {};
	public TutorialEvent eventToListenFor = 0;
	public TutorialController nextScreen = null;
	public TutorialEventHandler nextEvent = null;
	public TutorialCameraMover nextCameraMove = null;

	[StaticClean]
	public static void StaticClean()
	{
		eventDispatched = null;
	}
	

	void OnEnable()
	{
		TutorialTransitionControl nextController = this.GetComponent<TutorialTransitionControl>();
		if(nextController != null)
		{
			nextController.SetFilter(); //make sure transition filter is correctly set out of previous transition
		}

		// When set, enabling the object starts listening without any other component calling
		// Listen.
		if(listenOnEnable)
		{
			Listen();
		}
	}

	void Start()
	{
	}

	public static void Dispatch(TutorialEvent e)
	{
		UberDebug.LogChannel("FTUE", "FTUE dispatch event = " + e.ToString());

		if(eventDispatched != null)
		{
			eventDispatched(e);
		}
	}

	public virtual void Listen()
	{
		// A step whose event already fired during a rewind advances at once. The asterisk is still
		// added so that advanceToNext has one to strip.
		if(flowState == FlowState.FAST_FORWARD)
		{
			gameObject.name += "*";
			advanceToNext();
			return;
		}
		else
		{
			flowState = FlowState.PLAY;
		}
		gameObject.name += "*";

		if(eventDialogue != null)
		{
			eventDialogue.OpenScreen(eventDialogue.gameObject.GetComponent<Animator>());
		}

		// Removing before adding keeps a single subscription even if Listen runs more than once.
		eventDispatched -= HandleEvent;
		eventDispatched += HandleEvent;
		UnityEngine.Debug.Log(gameObject.name + ": Listening for " + eventToListenFor);
	}

	protected virtual void HandleEvent(TutorialEvent e)
	{
		if(flowState == FlowState.FAST_FORWARD)
		{
			return; //don't care
		}

		if(e == eventToListenFor)
		{
			// Unsubscribing first makes this handler ignore later dispatches of the same event.
			eventDispatched -= HandleEvent;

			if(flowState == FlowState.PLAY)
			{
				advanceToNext();
			}
			else if(flowState == FlowState.IN_REWIND)
			{
				// The event arrived while a dialogue rewind was playing, so the step does not
				// advance now; the next Listen call on this handler passes straight through it.
				flowState = FlowState.FAST_FORWARD;
			}
		}
		else if(e == TutorialEvent.TRANSITION_NOT_ALLOWED)
		{
			UnityEngine.Debug.Log(gameObject.name + " Transition not allowed event received");
			if(eventDialogue != null) //display this transition's dialogue if available
			{
				eventDialogue.OpenScreen(eventDialogue.gameObject.GetComponent<Animator>());
			}
			//else if there's the most recent dialogue instance we need to replay from, do replay
			else if(TutorialController.mostRecentDialogue != null)
			{
				UnityEngine.Debug.Log( "Replaying dialogue " + TutorialController.mostRecentDialogue.gameObject.name);
				// Records this handler as the target for resuming once the rewind ends.
				TutorialController.s_ResumeRewindTargetEvent = this;
				TutorialController.mostRecentDialogue.RewindDialogue();
				flowState = FlowState.IN_REWIND;
			}
		}
	}

	public virtual void advanceToNext()
	{
		// Strips the trailing asterisk that Listen added. This relies on Listen having run first;
		// otherwise a real character of the name is removed.
		this.gameObject.name = this.gameObject.name.Remove(this.gameObject.name.Length-1);
		//dialog is ending, make the next thing active and start listening
		if(this.gameObject != null)
		{
			this.gameObject.SetActive(false);
		}
		// Only one successor is used, in the priority order nextEvent, nextScreen, nextCameraMove;
		// with none of them set, the tutorial sequence ends.
		if(nextEvent != null)
		{
			// Listen runs before the successor's object is activated.
			nextEvent.Listen();
			nextEvent.gameObject.SetActive(true);
		}
		else if(nextScreen != null)
		{
			nextScreen.OpenScreen(nextScreen.gameObject.GetComponent<Animator>());
		}
		else if(nextCameraMove != null)
		{
			nextCameraMove.gameObject.SetActive(true);
		}
		else if (eventToListenFor != TutorialEvent.USE_MULTI_EVENT)//make sure we're not just skipping the virtual'd event
		{
			HintSystem.EndTutorialSequence();
		}
	}

	/// <summary>
	/// Walks the chain to the first step that shows something. A nextScreen wins; next comes a
	/// nextEvent that has its own dialogue; otherwise the search continues from that nextEvent. For
	/// A→B→C, where only C has a nextScreen and no step has a dialogue, the result is C's screen
	/// object. Once a nextEvent exists, this handler's nextCameraMove is never checked.
	/// </summary>
	public static GameObject FindNextDialogueTrigger(TutorialEventHandler e)
	{
		if(null != e.nextScreen)
		{
			return e.nextScreen.gameObject;
		}

		if(null != e.nextEvent )
		{
			if(e.nextEvent.eventDialogue)
				return e.nextEvent.gameObject;
			else 
				return FindNextDialogueTrigger(e.nextEvent);
		}
		if(null != e.nextCameraMove )
		{
			return e.nextCameraMove.gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// Adds one per nextEvent link and one for the final nextScreen. Starting from stage 0 with
	/// A→B, where B has a nextScreen, the call recurses with 1 and returns 2. If the chain ends
	/// without a nextScreen, the result is 0 whatever was counted.
	/// </summary>
	protected static int FindNextDialogueStage(TutorialEventHandler e, int currentstage)
	{
		if(e.nextEvent != null )
		{
			return FindNextDialogueStage(e.nextEvent, currentstage+1);
		}
		else if(e.nextScreen != null )
		{
			return currentstage+1;
		}
		
		return 0;
	}
	
}
