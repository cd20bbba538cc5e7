/*
 * Shows previous/next buttons that move the camera between built mills. It listens to the HUD
 * visibility manager. In kitchen mode the buttons appear only when the touch manager's current
 * room is a parallel or serial mill and at least two mills exist; every other mode hides them. The
 * mill list is fetched from the basement manager when the buttons are shown and cleared when
 * hidden. Each click moves to the neighbour of the current mill with wrap-around.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MillsNavigationWidget : MonoBehaviour
{
    [SerializeField]
    private Button m_PrevButton;
    [SerializeField]
    private Button m_NextButton;

    private HotelBasementManager m_BasementManager;
    private HUDElementsVisibilityManager m_HUDController;
    private HotelTouchManager m_HotelTouchManager;
    private MillController m_CurrentMill;

    private List<MillController> m_Mills = new List<MillController>();

    /// <summary>
    /// Handlers follow the enabled state. AddEventHandlers checks for a HUD controller because
    /// OnEnable can run before Initialize supplies one.
    /// </summary>
    private void OnDisable()
    {
        RemoveEventHandlers();
    }

    private void OnEnable()
    {
        AddEventHandlers();
    }

    private void RemoveEventHandlers()
    {
        if (m_HUDController)
        {
            m_HUDController.VisibilityChanged -= HandleHUDController_VisibilityChanged;
        }
    }

    private void AddEventHandlers()
    {
        if (m_HUDController)
        {
            // Remove-then-add keeps a single subscription across repeated enables and Initialize
            // calls.
            m_HUDController.VisibilityChanged -= HandleHUDController_VisibilityChanged;
            m_HUDController.VisibilityChanged += HandleHUDController_VisibilityChanged;
        }
    }

    private void HandleHUDController_VisibilityChanged(HUDElementsVisibilityManager.VisibilityMode mode)
    {
        switch (mode)
        {
            case HUDElementsVisibilityManager.VisibilityMode.KITCHEN:
                {
                    if (null == m_HotelTouchManager || null == m_HotelTouchManager.currentRoom)
                    {
                        SetVisible(false);
                        return;
                    }

                    SetVisibilityForMillObject(m_HotelTouchManager.currentRoom);
                }
                break;
            default:
                SetVisible(false);
                break;
        }
    }

    public void Initialize(HotelBasementManager basementManager, HUDElementsVisibilityManager hudController, HotelTouchManager hotelTouchManager)
    {
        m_BasementManager = basementManager;
        m_HUDController = hudController;
        m_HotelTouchManager = hotelTouchManager;

        // Subscribes here as well, for a widget already enabled when Initialize runs.
        AddEventHandlers();
    }

    private void SetVisibilityForMillObject(GameObject obj)
    {
        if (null == m_BasementManager)
        {
            SetVisible(false);
            return;
        }

        var unlockRoomManager = obj.GetComponent<UnlockRoomManager>();
        if (null == unlockRoomManager)
        {
            SetVisible(false);
            return;
        }

        switch (unlockRoomManager.roomType)
        {
            case UnlockRoomManager.RoomType.PARALLEL_MILL:
            case UnlockRoomManager.RoomType.SERIAL_MILL:
                // The only place the current mill is set; Prev and Next navigate relative to it.
                m_CurrentMill = obj.GetComponent<MillController>();
                SetVisible(true);
                break;
            default:
                SetVisible(false);
                break;
        }
    }

    private void PopulateMills()
    {
        if (null == m_BasementManager)
        {
            return;
        }

        m_Mills.Clear();
        m_BasementManager.GetAvailableMills(m_Mills);
    }

    public void SetVisible(bool value)
    {
        if (value)
        {
            // Fetches only when empty, so the list stays as fetched until the buttons are hidden.
            if (0 == m_Mills.Count)
            {
                PopulateMills();
            }

            // if there is only 1 mill, we shouldn't display navigation button
            if (1 >= m_Mills.Count)
            {
                value = false;
            }
        }
        else
        {
            // Clearing on hide forces a fresh fetch the next time the buttons show.
            m_Mills.Clear();
        }

        m_PrevButton.gameObject.SetActive(value);
        m_NextButton.gameObject.SetActive(value);
    }

    public void ClickPrev()
    {
        if (1 >= m_Mills.Count)
        {
            return;
        }

        // Clicks are ignored during a camera transition and when the current mill is not in the
        // list.
        if (m_HotelTouchManager.CurrentViewMode == HotelTouchManager.ViewMode.IN_TRANSITION)
        {
            return;
        }

        int prevIndex = m_Mills.IndexOf(m_CurrentMill);
        if (0 > prevIndex)
        {
            return;
        }

        int count = m_Mills.Count;
        // Adding count keeps the index non-negative: with 3 mills, index 0 becomes (0-1+3)%3 = 2.
        prevIndex = (prevIndex - 1 + count) % count;

        var prevMill = m_Mills[prevIndex];

        // Any open popup is dismissed before the camera moves.
        PopUpController.Instance.DismissPopup();
        m_HotelTouchManager.TransitionRoomView(prevMill.gameObject, false);
    }

    public void ClickNext()
    {
        if (1 >= m_Mills.Count)
        {
            return;
        }

        if (m_HotelTouchManager.CurrentViewMode == HotelTouchManager.ViewMode.IN_TRANSITION)
        {
            return;
        }

        int nextIndex = m_Mills.IndexOf(m_CurrentMill);
        if (0 > nextIndex)
        {
            return;
        }

        int count = m_Mills.Count;
        // Wraps past the end: with 3 mills, index 2 becomes 0.
        nextIndex = (nextIndex + 1) % count;

        var nextMill = m_Mills[nextIndex];

        PopUpController.Instance.DismissPopup();
        m_HotelTouchManager.TransitionRoomView(nextMill.gameObject, false);
    }
}
