/*
 * The base class for unlock popups. Its configuration and display hooks do nothing by default.
 * OnButtonDown is a delegate that subclasses invoke from CallDelegate.
 */
using UnityEngine;

public class UnlockPopupManager : MonoBehaviour
{
	public delegate void UpdateDelegate();

	public GameObject localCloseButton;
	/// <summary>
	/// This is assigned from outside. The CallDelegate overrides invoke it.
	/// </summary>
	public UpdateDelegate OnButtonDown;

	public virtual void Configure(int roomId, UnlockRoomManager.RoomType roomType, bool forceUnlockable = false)
	{
	}

	public virtual void ConfigureButton(bool buttonEnabled, int amount, bool showUnlockIcon = true)
	{
	}

	public virtual void SetCost(int amount)
	{
	}

	public virtual void SetDescription(string val)
	{
	}

	public virtual void CallDelegate()
	{
	}

	public virtual void DismissPopup()
	{
	}

	public virtual bool TryUnlock(UnlockRoomManager unlockRoomManager)
	{
		// Every concrete popup must override TryUnlock, because the base throws.
		throw new System.NotImplementedException("Please don't be lazy.");
	}
}
