/*
 * Coordinates tutorial stages and hints as static state built around one blackboard of facts.
 * StaticInit creates the blackboard and hooks game events that stamp times and names into it. Load
 * restores saved facts and builds each hint's criteria, formatter and step sequence from JSON plus
 * config parameters. Initialize turns configured tutorials that are not yet done into triggers and
 * loads their scenes additively. Update runs at most once a second: it starts the first tutorial
 * whose criteria hold, or else keeps a single pending hint, announcing it through HintAvailable or
 * withdrawing it through HintInvalidated. ShowHint plays the pending hint, and ClearHint records
 * it and saves.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using CollectionExtensions;
using TimeExtensions;

public class HintSystem
{
	/// <summary>
	/// The same name serves both Save and Persister.Load, so saved facts are read back from the
	/// place they were written.
	/// </summary>
	private static readonly string HINT_SYSTEM_FILE_NAME = "HintSystem";
	public static Context Blackboard = null; // For saving

	/// <summary>
	/// Holds one entry per configured tutorial that was neither done nor already loaded when
	/// Initialize ran.
	/// </summary>
	private static List<TutorialTrigger> TutorialTriggers = new List<TutorialTrigger>();
	private static List<Hint> hints = new List<Hint>();
	/// <summary>
	/// While this is true, Update neither starts tutorials nor handles hints. EndTutorialSequence
	/// and AbortTutorialSequence clear it.
	/// </summary>
	private static bool tutorialInProgress = false;
	/// <summary>
	/// Stage name of the running tutorial; EndTutorialSequence marks it done as a fact.
	/// </summary>
	private static string currentSceneName = null;

	/// <summary>
	/// The hint currently offered to the player. Update sets it, and it is dropped on invalidation
	/// or by ClearHint.
	/// </summary>
	private static Hint pendingHint = null;


	public static bool overrideInteractionControls = false;

	public static event Action HintAvailable = delegate {};
	public static event Action HintInvalidated = delegate {};

	// Never update everything. That will kill the performance and/or battery life
	private static DateTime lastUpdateTime = new DateTime();

	public static bool TutorialInProgress { get { return tutorialInProgress; } }

	public struct TrackerInfo
	{
		public int hintId;
		public string formatterText;
	}

	internal static Hint PendingHint { get { return pendingHint; } }

	/// <summary>
	/// With no pending hint, the default struct is returned, giving hintId 0 and a null
	/// formatterText.
	/// </summary>
	public static TrackerInfo GetTrackerInfo()
	{
		if (pendingHint == null)
		{
			return default(TrackerInfo);
		}
		return new TrackerInfo()
		{
			hintId = pendingHint.id,
			formatterText = pendingHint.formatter == null ? string.Empty : pendingHint.formatter.ToString()
		};
	}

	public static bool Paused { get; set; }

	private enum FactType { STRING, NUMBER }

	/// <summary>
	/// TutorialTriggers is set to null rather than emptied, so StaticInit must run again before
	/// Initialize, Update or any other member that reads it. Resetting both events drops every
	/// subscriber from the previous session.
	/// </summary>
	[StaticClean]
	public static void StaticClean()
	{
		Blackboard = null;

		if(TutorialTriggers != null)
			TutorialTriggers.Clear();
		
		TutorialTriggers = null;
		if( pendingHint != null )
			pendingHint.Completed -= ClearHint;
		pendingHint = null;
		hints.Clear();
		tutorialInProgress = false;
		currentSceneName = string.Empty;
		HintAvailable = delegate { };
		HintInvalidated = delegate { };
	}
 
	/// <summary>
	/// Each -= before += keeps a repeated init from hooking the same handler twice.
	/// </summary>
	[StaticInit( 300 )]
	public static void StaticInit()
	{
		Blackboard = new Context();
		TutorialTriggers = new List<TutorialTrigger>();
		tutorialInProgress = false;
		currentSceneName = string.Empty;
		overrideInteractionControls = false;
		Paused = false;
		// Register the event
		GuestRoom.OnGuestCheckingOut -= OnGuestCheckingOut;
		GuestRoom.OnGuestCheckingOut += OnGuestCheckingOut;
		GuestRoom.OnGuestCheckedOut -= OnGuestCheckedOut;
		GuestRoom.OnGuestCheckedOut += OnGuestCheckedOut;
		OrderManagerModel.Instance.OnUpdate -= CheckOrderReady;
		OrderManagerModel.Instance.OnUpdate += CheckOrderReady;
		Refinement.RefinementCompleted -= OnRefinementCompleted;
		Refinement.RefinementCompleted += OnRefinementCompleted;
		Refinement.RefinementCollected -= OnRefinementCollected;
		Refinement.RefinementCollected += OnRefinementCollected;
		ProgressionModel.Instance.OnHotelNameUpdated -= HotelNameChanged;
		ProgressionModel.Instance.OnHotelNameUpdated += HotelNameChanged;
	}

	/// <summary>
	/// The scene name doubles as the completion fact, so a tutorial whose fact is true is skipped.
	/// A saved completion only counts if Load has already filled the blackboard.
	/// </summary>
	public static void Initialize()
	{
		// Create Trigger Conditions from the resource 
		foreach(KeyValuePair<int, Dictionary<string, object>> tutorialDict in GameConfig.Instance.tutorials)
		{
			var conditionString = tutorialDict.Value.GetAs<string, object, string>( "condition", string.Empty );
			var sceneToLoad = tutorialDict.Value.GetAs<string, object, string>( "scene", string.Empty );
			var alreadyDone = Blackboard.getFactAsBool( sceneToLoad );

			if( alreadyDone )
			{
				continue;
			}

			var condition = new Criteria( HintSystem.Blackboard );
			// Fires at the configured player level, for as long as this tutorial's scene is not
			// recorded as done.
			if( conditionString == "PLAYER_LV_EQ" )
			{
				var playerLevel = tutorialDict.Value.GetAs<string, object, int>( "param", 0 );
				condition.QueryVerified( new PlayerLevelEquals( playerLevel ) )
					.FactIsNot( sceneToLoad );
			}
			else if( conditionString == "TUTORIAL_STAGE_COMPLETE" )
			{
				var namestring = tutorialDict.Value.GetAs<string, object, string>( "param", string.Empty );
				// Fires once the named stage's fact holds and this scene's fact does not. Any
				// other condition string leaves the criteria with no conditions added.
				condition.FactIs( namestring ).FactIsNot( sceneToLoad );
			}

			var trigger = new TutorialTrigger();
            trigger.criteria = condition;
			trigger.stageName = sceneToLoad;
			// A scene that is already loaded is skipped without a trigger, so running Initialize
			// again adds no duplicates.
			if( SceneManager.GetSceneByName( trigger.stageName ).isLoaded )
				continue;
			SceneManager.LoadScene( trigger.stageName, LoadSceneMode.Additive );
			trigger.isFired =  false;
			TutorialTriggers.Add( trigger );
		}

		// Setting the last update to the Unix epoch lets the next Update pass its one-second
		// throttle.
		lastUpdateTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
	}

	public static bool HasAnyLoadedTutorial()
	{
		return 0 < TutorialTriggers.Count;
	}
 
	public static List<TutorialTrigger> GetAllLoadedTutorialScenes()
	{
		// The list is new but the triggers in it are shared, so changing one changes the live
		// trigger.
		return TutorialTriggers.ToList(); // Warning: this is a cheap copy
	}
	 
	public static void UnloadTutorial()
	{
		// Marks every loaded stage done so Initialize skips it afterwards, then saves; the trigger
		// list itself is left unchanged.
		for( int i = 0; i<TutorialTriggers.Count; ++i )
		{
			SceneManager.UnloadSceneAsync( TutorialTriggers[ i ].stageName );
			Blackboard.addFact( TutorialTriggers[ i ].stageName, true );
		}
		Save();
	}

	public static void AddTutorialStage( string stagename, GameObject startingNode )
	{
		// Attaches the start node to the first trigger with that stage. The warning covers stages
		// that have no trigger, such as one already done.
		foreach( var tutorial in TutorialTriggers )
		{
			if( tutorial.stageName == stagename )
			{
				tutorial.startNode = startingNode;
				return;
			}
		}
		UberDebug.LogWarningChannel( "Hint System", "Failed to register tutorial starting node for stage " + stagename );
	}


	public static void BeginTutorialSequence()
	{
		// Holds off persistence flushing until EndTutorialSequence or ClearHint turns it back on.
		Persister.allowFlush = false;
	}

	public static void AbortTutorialSequence()
	{
		// Unlike EndTutorialSequence, this records nothing. The trigger's isFired stays true, so
		// Update does not restart it this session.
		tutorialInProgress = false;
		ProgressionModel.Instance.freeSpeedup = false;
	}

	public static void EndTutorialSequence()
	{
		// Setting the scene's fact to true makes Initialize skip this tutorial from now on and
		// lets TUTORIAL_STAGE_COMPLETE conditions that name it pass.
		Blackboard.addFact( currentSceneName, true );
		TutorialUIHint.Release();
		ProgressionModel.Instance.freeSpeedup = false;
		TutorialGameActions.UnlockCamera();
		Save();
		// Force to save on progress. Upstream wants it.
		Persister.allowFlush = true;
		Persister.Flush();
		tutorialInProgress = false;
	}

	public static void Save()
	{
		PlayerDataManager.instance.Save( HINT_SYSTEM_FILE_NAME, Blackboard );
	}


	public static void ShowHintById(int hintId)
	{
		// Unknown ids are ignored. The hint plays without becoming pendingHint or hooking
		// ClearHint, so no triggered or shown facts are written for it.
		var hint = hints.FirstOrDefault(x => hintId == x.id);
		if (hint == null)
		{
			return;
		}
		hint.Present();
		GameTracker.TrackFunnel("Hint" + hintId, GameTrackerGenericStages.Stage32_Tap_hint, "Tap on hint " + hintId);
	}

	public static void ShowHint()
	{
		// ClearHint is hooked to the hint's Completed event, so finishing the sequence records the
		// hint and saves.
		pendingHint.Present();
		pendingHint.Completed += ClearHint;
		if( pendingHint.formatter != null )
		{
			GameTracker.TrackHint( ProgressionModel.Instance.currentLevel, pendingHint.id.ToString(), pendingHint.formatter.GetTextKey(), 2 );
		}

	}

	public static void ClearHint()
	{
		// Triggered and Shown below update the counter and the shown time that the
		// HINT_TIMES_TRIGGERED_LT, HINT_COOLDOWN_TIME_GT and HINT_TIME_SINCE_LAST_SHOWN_GT
		// criteria read.
		pendingHint.Completed -= ClearHint;
		UberDebug.LogChannel( "Hint System", "Clear hint!" );
		if( pendingHint.formatter != null )
		{
			GameTracker.TrackHint( ProgressionModel.Instance.currentLevel, pendingHint.id.ToString(), pendingHint.formatter.GetTextKey(), 3 );
		}
		pendingHint.Triggered();
		pendingHint.Shown();
		pendingHint = null;
		Save();
		Persister.allowFlush = true;
		Persister.Flush();
	}

	public static void Update()
	{
		if( Paused )
		{
			return;
		}
		if( tutorialInProgress )
		{
			return;
		}

		// Only update every 1 second
		DateTime currentTime = DateTime.UtcNow;
		// Example: with the last run at 10.0 s and now at 10.4 s, the difference is 0.4 and the
		// method returns. At 11.2 s it runs and stores 11.2.
		double secondDiff = (currentTime - lastUpdateTime).TotalSeconds;

		if( secondDiff < 1 )
			return;

		lastUpdateTime = currentTime;

		// Update tutorial
		for( int t = 0; t < TutorialTriggers.Count; ++t )
		{
			var trigger = TutorialTriggers[ t ];
			// Only the first trigger whose criteria hold is considered in each pass. If it has no
			// start node, it logs a warning and stays unfired, so it is retried a second later.
			if( !tutorialInProgress && !trigger.isFired && trigger.criteria.isMet() )
			{
				UberDebug.LogChannel( "Hint System", "Beginning scene " + trigger.stageName );
				if( null != trigger.startNode )
				{
					currentSceneName = trigger.stageName;
					trigger.startNode.SetActive( true );
					trigger.isFired = true;
					tutorialInProgress = true;
				}
				else
				{
					UberDebug.LogWarningChannel( "Hint System", "Trying to activate a hint scene before startnode is assigned." );
				}

				break;
			}
		}

		if( tutorialInProgress )
		{
			return;
		}

		// A pending hint whose criteria no longer hold is withdrawn. This lets the button hide and
		// lets the search below pick a new hint in the same pass.
		if( pendingHint != null && !pendingHint.criteria.isMet() )
		{
			Debug.Log( "Invalidating hint " + pendingHint.id );
			pendingHint.Completed -= ClearHint;
			HintInvalidated();
			pendingHint = null;
		}

		if( pendingHint == null )
		{
			// Hints are tried in list order and the first match wins. Every hint examined up to
			// and including that one gets its checked time stamped.
			for( int h = 0; h < hints.Count; ++h )
			{
				var hint = hints[ h ];
				hint.Checked();
				if( hint.criteria.isMet() )
				{
					UberDebug.LogChannel( "Hint System", "Hint " + hint.id + " fired." );
					pendingHint = hint;
					HintAvailable();

					break;
				}
			}
		}
	}

	public static void Load()
	{
		Persister.Load( HINT_SYSTEM_FILE_NAME, Blackboard );
		// The hint file is chosen by appending GameConfig.FTUEKey to the path.
		string jsonPath = "JSON/hints" + GameConfig.FTUEKey;
		var hintJson = Resources.Load(jsonPath) as TextAsset;
		var proxy = JsonConvert.DeserializeObject< List< HintSerializationProxy > >( hintJson.text );
		foreach( var hintProxy in proxy )
		{
			Criteria hintCriteria = new Criteria( Blackboard );
			// The conditions are the config entries whose hint_id equals this hint's id, and each
			// one adds another check to the same criteria.
			var conditionsWithID = GameConfig.Instance.hint_params.Where( x => x.Value.GetAs<string, object, int>( "hint_id", 0 ) == hintProxy.id ).Select( x => x.Value );
			UberDebug.LogChannel( "Hint System", "Setting up hint " + hintProxy.id + " Condition count " + conditionsWithID.Count() );

			Hint hint = new Hint();
			hint.id = hintProxy.id;
			foreach( var condition in conditionsWithID )
			{
				var paramName = condition.GetAs<string, object, string>( "param_name", string.Empty );
				if( paramName == "PLAYER_LV_EQ" )
				{
					var playerLevel = condition.GetAs<string, object, int>( "param_value", 0 );
					UberDebug.LogChannel( "Hint System", "Add query PLAYER_LEVEL_EQ value " + playerLevel );
					hintCriteria.QueryVerified( new PlayerLevelEquals( playerLevel ) );
				}
				else if( paramName == "PLAYER_LV_EQLT" )
				{
					var playerLevel = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new PlayerLevelLessThanOrEquals( playerLevel ) );
				}
				else if( paramName == "FILLABLE_ORDER_EXISTS" )
				{
					hintCriteria.QueryVerified( new FillableOrderExists() );
				}
				else if( paramName == "MILL_TO_UNVEIL_EXISTS" )
				{
					hintCriteria.QueryVerified( new MillToUnveilExists() );
					// When several parameters set a formatter, the last one listed wins.
					hint.formatter = new MillToUnveilHintTextFormatter( Blackboard );
				}
				else if( paramName == "AFFORDABLE_MILL_UNLOCK_EXISTS" )
				{
					hintCriteria.QueryVerified( new AffordableMillUnlockExists() );
					hint.formatter = new AffordableMillUnlockHintTextFormatter( Blackboard );
				}
				else if( paramName == "AFFORDABLE_GUEST_ROOM_EXISTS" )
				{
					hintCriteria.QueryVerified( new AffordableGuestRoomExists() );
					hint.formatter = new AffordableGuestRoomHintTextFormatter( Blackboard );
				}
				else if( paramName == "UNLOCKABLE_FLOOR_EXISTS" )
				{
					hintCriteria.QueryVerified( new UnlockableFloorExists() );
				}
				else if( paramName == "TELEGRAM_IS_AVAILABLE" )
				{
					hintCriteria.QueryVerified( new TelegramIsAvailable() );
				}
				else if( paramName == "EMPTY_GUEST_ROOM_EXISTS" )
				{
					hintCriteria.QueryVerified( new EmptyGuestRoomExists() );
				}
				else if( paramName == "UNLOCKABLE_GUEST_ROOM_EXIST" )
				{
					hintCriteria.QueryVerified( new UnlockableGuestRoomExists() );
				}
				else if( paramName == "AFFORDABLE_GUEST_ROOM_UPGRADE_EXISTS" )
				{
					hintCriteria.QueryVerified( new UpgradableGuestRoomExists() );
					hint.formatter = new UpgradableGuestRoomHintTextFormatter( Blackboard );
				}
				else if( paramName == "GUEST_ROOM_UPGRADE_GOAL_EXISTS" )
				{
					var query = new GuestRoomUpgradeGoalExists();
					hintCriteria.QueryVerified( query );
					// This query object also serves as the hint's text formatter.
					hint.formatter = query;
				}
				else if( paramName == "TIME_SINCE_CHECKOUT_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new TimeElapsedGreaterThan( "last_checkout_time", elapse ) );
				}
				else if( paramName == "TIME_SINCE_LAST_ORDER_READY_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new TimeElapsedGreaterThan( "last_order_ready_time", elapse ) );
				}
				else if( paramName == "TIME_SINCE_LAST_ORDER_FILLED_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new TimeElapsedGreaterThan( "last_order_filled_time", elapse ) );
				}
				else if( paramName == "COLLECTIBLE_PRODUCT_EXISTS_TIME_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new CollectibleProductExistsTimeGreaterThan( elapse ) );
					hint.formatter = new CollectibleProductHintTextFormatter( Blackboard );
				}
				else if( paramName == "HINT_COOLDOWN_TIME_GT" )
				{
					var coolDownTime = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new HintCooldownTimeGreaterThan( "hint" + hint.id + "_shown_time", coolDownTime ) );
				}
				else if( paramName == "HINT_TIMES_TRIGGERED_LT" )
				{
					var times = condition.GetAs<string, object, int>( "param_value", 0 );
					// Compares against the counter that Hint.Triggered increments each time
					// ClearHint runs for this hint.
					hintCriteria.FactLessThan( "hint" + hint.id + "_triggered_times", times );
				}
				else if( paramName == "HINT_TIME_SINCE_LAST_SHOWN_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new TimeElapsedGreaterThan( "hint" + hint.id + "_shown_time", elapse ) );
				}
				else if( paramName == "HINT_TIME_SINCE_LAST_CHECKED_GT" )
				{
					var elapse = condition.GetAs<string, object, int>( "param_value", 0 );
					hintCriteria.QueryVerified( new TimeElapsedGreaterThan( "hint" + hint.id + "_checked_time", elapse ) );
				}
				else
				{
					// Unknown parameters are logged and add no condition.
					UberDebug.LogErrorChannel( "Hint System", "Unknow hint param " + paramName );
				}
			}
			hint.criteria = hintCriteria;

			// The sequence is built after the conditions because dialogue steps take
			// hint.formatter, which the loop above sets. Unknown step types are dropped without a
			// message.
			hint.sequence = new List< HintState >();
			foreach( var sequenceState in hintProxy.sequence )
			{
				if( sequenceState.type == "dialogue" )
				{
					var dialogueState = new DialogueState( hint.formatter );
					dialogueState.lines = sequenceState.lines;
					dialogueState.actor = sequenceState.actor;
					hint.sequence.Add( dialogueState );
				}
				else if( sequenceState.type == "camera_pan" )
				{
					var panState = new PanCameraState( HintSystem.Blackboard, sequenceState.pan_target );
					hint.sequence.Add( panState );
				}
				else if( sequenceState.type == "event" )
				{
					var eventState = new EventState( sequenceState.event_name, sequenceState.pointer_target, sequenceState.filter_key );
					hint.sequence.Add( eventState );
				}
				else if( sequenceState.type == "popup" )
				{
					var popupState = new PopupState( sequenceState.popup_name );
					hint.sequence.Add( popupState );
				}
			}

			hints.Add( hint );
		}
	}

	private static void CheckOrderReady()
	{
		var slots = OrderManagerModel.Instance.GetOrderSlots();
		foreach (var slot in slots)
		{
			// Each update that finds a ready order with its deletion timer at 0 rewrites the stamp
			// with the current time. If no slot qualifies, the fact is removed.
			if (slot.order.IsReadyToBeFilled() && slot.deletionTimer.timeLeft == 0)
			{
				Blackboard.addFact( "last_order_ready_time", DateTime.UtcNow.ToUnixTime() );
				return;
			}
		}
		Blackboard.removeFact( "last_order_ready_time" );
	}

	private static void OnGuestCheckedOut( int guestId )
    {
		// This stamp is what TIME_SINCE_CHECKOUT_GT conditions measure from.
		Blackboard.addFact( "last_checkout_time", DateTime.UtcNow.ToUnixTime() );
    }

	private static void OnRefinementCompleted( Refinement refinement )
	{
		UberDebug.LogChannel( "Hint System", "Recording refinement completed " + refinement.SlotId );
		// Keeps one fact per refinement slot; OnRefinementCollected removes it again.
		Blackboard.addFact( refinement.SlotId + "_ready_time", DateTime.UtcNow.ToUnixTime() );
	}

	private static void OnRefinementCollected( Refinement refinement )
	{
		UberDebug.LogChannel( "Hint System", "Clearing refinement collected" + refinement.SlotId );
		if( Blackboard.FactExistsAsNumber( refinement.SlotId + "_ready_time" ))
			Blackboard.removeFact( refinement.SlotId + "_ready_time" );
	}

	private static void HotelNameChanged()
	{
		Blackboard.addFact( "hotel_name", ProgressionModel.Instance.hotelName );
	}

	private static void OnGuestCheckingOut(int guestId)
    {
        var guestData = GuestStaticData.Get(guestId);
        // Stores the checking-out guest's name key as a fact, so it is saved with the blackboard.
        Blackboard.addFact("most_recent_checking_out_guest_name_key", guestData.guestNameKey);
    }
}
