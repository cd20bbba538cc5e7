/*
 * Drives one room's marker on the overview screen: it toggles the highlight, light mask and
 * selection button, passes score and status data to child components, and switches between the
 * star, style and status views. Button clicks are forwarded as events. Check-in and check-out icon
 * clicks reach listeners only while AllowClickingRoomStatusIcon is true; OverviewUIController sets
 * it to true on refresh and to false during check-in selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 618
public class OverviewRoomUI : MonoBehaviour
{
    [SerializeField]
    RoomStyleMeterController m_StyleMeterController;
    [SerializeField]
    Image m_Highlight;
    [SerializeField]
    Image m_LightMask;
    [SerializeField]
    GameObject m_StyleView;
    [SerializeField]
    GameObject m_StarView;
    [SerializeField]
    GameObject m_StatusView;
    [SerializeField]
    OverviewRoomStatus m_OverviewRoomStatus;
    [SerializeField]
    Button m_OverviewRoomButton;


    [HideInInspector]
    public bool AllowClickingRoomStatusIcon;

    public delegate void IconClicked();
    public event IconClicked OnIconCheckOutClicked;
    public event IconClicked OnIconCheckInClicked;

    public delegate void RoomClicked(OverviewRoomUI roomUI);
    public event RoomClicked OnRoomClicked;

    // Start is called before the first frame update
    void Start()
    {
    }


    public void ShowHighlight(bool show)
    {
        m_Highlight.enabled = show;
    }


    public void EnableLightMask(bool enable)
    {
        m_LightMask.enabled = enable;
        // Both the Image component and its GameObject are toggled, so the mask stays hidden even
        // if only one of them is later re-enabled.
        m_LightMask.gameObject.SetActive(enable);
    }


    public void EnableOverviewSelectionOfRoom(bool enable)
    {
        m_OverviewRoomButton.gameObject.SetActive(enable);
    }


    public void UpdateScoreInfo(RoomScoreInfo roomScoreInfo,int roomLevel)
    {
        // The maximum number of stars is the rating rounded up, so 2.3 gives 3, and it is set
        // before the full score info is applied.
        m_StyleMeterController.SetMaxStar(Mathf.CeilToInt(roomScoreInfo.starRating));

        m_StyleMeterController.Set(roomScoreInfo);
    }

    public void UpdateRoomStatusInfo(RoomStatusInfo roomStatusInfo)
    {
        m_OverviewRoomStatus.UpdateRoomStatusInfo(roomStatusInfo);
    }


    /// <summary>
    /// In STYLE mode the style view appears only if the meter reports a style, so a room can end up
    /// showing none of the three views. Any other enum value leaves the views as they are.
    /// </summary>
    public void Show(OverviewUIController.OverviewStyle style)
    {
        switch (style)
        {
            case OverviewUIController.OverviewStyle.STAR:
                m_StarView.SetActive(true);
                m_StatusView.SetActive(false);
                m_StyleView.SetActive(false);
                break;
            case OverviewUIController.OverviewStyle.STYLE:
                m_StarView.SetActive(false);
                m_StatusView.SetActive(false);
                m_StyleView.SetActive(m_StyleMeterController.HasAnyStyle());
                break;
            case OverviewUIController.OverviewStyle.STATUS:
                m_StarView.SetActive(false);
                m_StatusView.SetActive(true);
                m_StyleView.SetActive(false);
                break;
        }
    }


    public void CheckOutClicked()
    {
        // These events have no default subscriber, so the null check keeps the invoke from running
        // with no listeners.
        if (OnIconCheckOutClicked!=null && AllowClickingRoomStatusIcon==true)
        {
            OnIconCheckOutClicked();
        }
    }

    public void CheckInClicked()
    {
        if (OnIconCheckInClicked != null && AllowClickingRoomStatusIcon == true)
        {
            OnIconCheckInClicked();
        }
    }


    /// <summary>
    /// Passes itself so the controller can find its RoomOverviewController by comparing each room's
    /// OverviewUi.
    /// </summary>
    public void OnRoomSelected()
    {
        if (OnRoomClicked != null)
        {
            OnRoomClicked(this);
        }
    }
}
