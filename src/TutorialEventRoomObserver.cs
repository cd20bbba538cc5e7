/*
 * On enable, finds the room whose transition target name matches m_TargetRoomId. It then listens
 * to that room's deco changes and to outside taps on its RoomTouchManager, and unhooks both on
 * disable. Subclasses override the deco handler to decide when to dispatch, while an outside tap
 * always raises TRANSITION_NOT_ALLOWED.
 */
using UnityEngine;
using System.Linq;

public class TutorialEventRoomObserver : TutorialEventDispatcher 
{
	[SerializeField] string m_TargetRoomId = string.Empty;	

	IRoomController m_RoomController;
	RoomTouchManager m_RoomTouchManager;

	protected IRoomController FindTargetRoom()
	{
		// Takes the first transition target with the configured name. The result is null if no
		// target matches or the match has no IRoomController.
		TutorialTransitionTarget transitionTarget = FindObjectsOfType<TutorialTransitionTarget>().Where(x => m_TargetRoomId == x.targetName).FirstOrDefault();
		if( null == transitionTarget )
		{
			return null;
		}

		IRoomController roomController = transitionTarget.GetComponent<IRoomController>();
		return roomController;
	}

	protected virtual void OnDisable()
	{
		// These null checks cover an enable that found no room or no touch manager.
		if( m_RoomController != null ) 
		{
			m_RoomController.OnDecoAddedOrRemoved -= HandleRoomController_OnDecoAddedOrRemoved;
		}
		if( null != m_RoomTouchManager )
		{
			m_RoomTouchManager.OnTapOutside -= HandleRoomDecoTouchManager_OnTapOutside;
		}
	}
	
	protected virtual void OnEnable()
	{
		m_RoomController = FindTargetRoom();
		if( m_RoomController == null )
		{
			Debug.LogWarning( "Missing target room component = " + typeof(IRoomController).Name );
			return;
		}
		m_RoomTouchManager = m_RoomController.roomTransform.GetComponent< RoomTouchManager >();
		// The -= before += keeps re-enabling from adding a second handler. Deco changes stay
		// hooked even when the touch manager is missing.
		m_RoomController.OnDecoAddedOrRemoved -= HandleRoomController_OnDecoAddedOrRemoved;
		m_RoomController.OnDecoAddedOrRemoved += HandleRoomController_OnDecoAddedOrRemoved;
		if( null == m_RoomTouchManager )
		{
			Debug.LogWarning( "Missing target room component = " + typeof(RoomDecoTouchManager).Name );
			return;
		}
		m_RoomTouchManager.OnTapOutside -= HandleRoomDecoTouchManager_OnTapOutside;
		m_RoomTouchManager.OnTapOutside += HandleRoomDecoTouchManager_OnTapOutside;
	}

	protected virtual void HandleRoomController_OnDecoAddedOrRemoved( IRoomController roomController)
	{
	}

	protected virtual void HandleRoomDecoTouchManager_OnTapOutside()
	{
		TutorialEventHandler.Dispatch( TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED );
	}
}
