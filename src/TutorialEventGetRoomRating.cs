/*
 * Dispatches its event on any deco change that leaves the watched room's star rating, cast to int,
 * at or above the target.
 */
using UnityEngine;

public class TutorialEventGetRoomRating : TutorialEventRoomObserver 
{
	[SerializeField] int m_TargetRating = 2;
	
	protected override void HandleRoomController_OnDecoAddedOrRemoved(IRoomController roomController)
	{
		int currentRoomRating = (int)roomController.GetScoreInfo( false ).starRating;
		if( currentRoomRating >= m_TargetRating )
		{
			Dispatch();
		}
	}
}
