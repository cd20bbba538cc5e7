/*
 * When enabled, pushes a guest toward checkout according to reason. None gives the configured
 * guest's checkout timer a zero duration, starts it and saves. OrderCompleted completes the timer
 * of the guest from the last completed order, if there is one. LevelUp waits for the next level
 * change and then begins the configured guest's checkout.
 */
using UnityEngine;

public class TutorialEventCheckout : TutorialEventDispatcher
{
	public enum Reason
	{
		OrderCompleted,
		LevelUp,
		None
	}
	
	public Reason reason;
	public int guestId;

	protected virtual void OnEnable ()
	{
		switch( this.reason )
		{
		case Reason.None:
			{
				PersistentTimer timer = GuestRoom.CheckOutTimerForGuest( guestId );
				timer.TotalDuration = 0;
				timer.Start();
				GuestRoom.Save();
				return;
			}
		case Reason.OrderCompleted:
			{
				Order order = ((Order)OrderManagerModel.Instance.lastCompletedOrder);
				if( order == null ) 
				{
					return;
				}
				PersistentTimer pt = GuestRoom.CheckOutTimerForGuest( order.guestId ); 
				pt.Complete();
				break;
			}
		case Reason.LevelUp:
			// Unhooking first avoids a double subscription when the object is enabled again, and
			// the handler unhooks itself after one level change.
			ProgressionModel.Instance.OnLevelUpdate -= HandleProgressionModel_OnLevelUp;
			ProgressionModel.Instance.OnLevelUpdate += HandleProgressionModel_OnLevelUp;
			break;
		}
	}

	void HandleProgressionModel_OnLevelUp (int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
	{
		ProgressionModel.Instance.OnLevelUpdate -= HandleProgressionModel_OnLevelUp;
		GuestRoom.BeginGuestCheckout( guestId );
	}
}
