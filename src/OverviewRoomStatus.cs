/*
 * Shows one room's state in an overview. Each update first hides every state view, then turns on
 * the one view that matches the room's status. A guest room shows the guest's portrait and rarity
 * frame, loaded from Resources, and hides the status text. A cleaning room shows the remaining
 * cleaning time, and each of the three waiting states shows its own marker. The cleaning time is
 * written only when UpdateRoomStatusInfo is called, so the caller must call it again for the text
 * to change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverviewRoomStatus : MonoBehaviour
{
    [SerializeField]
    TMP_Text m_IncomeText;
    [SerializeField]
    Image m_GuestIcon;
    [SerializeField]
    GameObject m_GuestView;
    [SerializeField]
    TMP_Text m_RoomStatusText;
    [SerializeField]
    TMP_Text m_CleaningText;
    [SerializeField]
    GameObject m_Cleaning;
    [SerializeField]
    GameObject m_WaitingToClean;
    [SerializeField]
    GameObject m_CheckingOut;
    [SerializeField]
    GameObject m_CheckingIn;
    [SerializeField]
    Image m_GuestBorder;
    public void UpdateRoomStatusInfo(RoomStatusInfo roomStatusInfo)
    {
        // Resetting every view first means a status change never leaves the previous state's view
        // visible. A status that matches none of the branches ends with all of them hidden.
        m_GuestView.SetActive(false);
        m_Cleaning.SetActive(false);
        m_CheckingIn.SetActive(false);
        m_CheckingOut.SetActive(false);
        m_WaitingToClean.SetActive(false);
        if (roomStatusInfo.roomStatus == RoomStatusInfo.RoomStatus.GUEST)
        {
            m_GuestView.SetActive(true);
            m_RoomStatusText.gameObject.SetActive(false);
            var imageName = GuestStaticData.Get(roomStatusInfo.guestId).portraitImageName;
            var icon = Resources.Load<Sprite>(imageName);
            m_GuestIcon.sprite = icon;
            var frameImageName = GuestStaticData.GetFrameImageNameByRarityType((GuestStaticData.RarityType)GuestStaticData.Get(roomStatusInfo.guestId).rarity);
            var frameImage = Resources.Load<Sprite>(frameImageName);
            m_GuestBorder.sprite = frameImage;
        }
        else if (roomStatusInfo.roomStatus == RoomStatusInfo.RoomStatus.CLEANING)
        {
            m_Cleaning.gameObject.SetActive(true);
            var cleaningTimer = roomStatusInfo.cleaningTimer;
            UpdateCleaningTimer(cleaningTimer);
        }
        else if (roomStatusInfo.roomStatus == RoomStatusInfo.RoomStatus.WAITING_TO_CHECK_IN)
        {
            m_CheckingIn.gameObject.SetActive(true);
        }
        else if (roomStatusInfo.roomStatus == RoomStatusInfo.RoomStatus.WAITING_TO_CHECK_OUT)
        {
            m_CheckingOut.gameObject.SetActive(true);
        }
        else if (roomStatusInfo.roomStatus == RoomStatusInfo.RoomStatus.WAITING_TO_CLEAN)
        {
            m_WaitingToClean.gameObject.SetActive(true);
        }
    }


    void UpdateCleaningTimer(PersistentTimer cleaningTimer){
        // For example, 1 hour 5 minutes 30 seconds reads "1h 5m 30s".
        m_CleaningText.text = $"{cleaningTimer.Hours}h {cleaningTimer.Minutes}m {cleaningTimer.Seconds}s";
    }
}
