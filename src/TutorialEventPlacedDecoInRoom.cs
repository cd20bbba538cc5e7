/*
 * Dispatches its event on any deco change after which the watched room holds at least the set
 * number of decos.
 */
using UnityEngine;

public class TutorialEventPlacedDecoInRoom : TutorialEventRoomObserver
{
	[SerializeField] int m_PlacedDecoCount = 5;
	
	protected override void HandleRoomController_OnDecoAddedOrRemoved(IRoomController roomController)
	{
		int placedDecoCount = roomController.GetDecoCount();
		if( placedDecoCount >= m_PlacedDecoCount )
		{
			Dispatch();
		}
	}
}
