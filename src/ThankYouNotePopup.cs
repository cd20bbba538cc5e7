/*
 * Shows the check-out note for the guest in GuestID: name, portrait, rarity frame and the reward
 * from the guest's room. GuestID has to be set before PresentTelegram is called. Checking out
 * raises CheckOutClicked with that id and then dismisses the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ThankYouNotePopup : MonoBehaviour
{
    /// <summary>
    /// Starts with a no-op handler so the event can be raised when nobody has subscribed.
    /// </summary>
    public event System.Action<int> CheckOutClicked = (_guestId) => { };

    [SerializeField]
    private Image guestImage;

    [SerializeField]
    private Image frameImage;

    [SerializeField]
    private TMP_Text rewardAmount;

    [SerializeField]
    private TMP_Text guestName;

    /// <summary>
    /// Hidden in the Inspector and assigned in code before PresentTelegram.
    /// </summary>
    [HideInInspector]
    public int GuestID;

    public void PresentTelegram()
    {
        GuestStaticData guestStaticData = GuestStaticData.Get(GuestID);
        if (guestStaticData == null)
        {
            Debug.LogWarning("Invalid guest id = " + GuestID);
            return;
        }
        guestName.text = TextManager.Instance.GetText(guestStaticData.guestNameKey);
        guestImage.sprite = Resources.Load<Sprite>(guestStaticData.iconName);
        string frameImageName = GuestStaticData.GetFrameImageNameByRarityType((GuestStaticData.RarityType)guestStaticData.rarity);
        frameImage.sprite = Resources.Load<Sprite>(frameImageName);
        // The reward comes from the room GuestsInRooms holds for this guest, not from static data.
        GuestRoom room = GuestRoom.GuestsInRooms[GuestID];
        rewardAmount.text = string.Empty + room.contractReward;

        // The tutorial event fires only when the guest data exists, because a missing guest
        // returns earlier.
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUEST_CHECKOUT_POPUP_SHOWED);
    }

    public void onCheckOutClicked()
    {
        // Subscribers are called before the dismissal, while the popup and GuestID are still
        // there.
        CheckOutClicked(GuestID);
        onCloseClicked();
    }

    public void onCloseClicked()
    {
        PopUpController.Instance.DismissPopup();
    }
}
