/*
 * Builds a list of guest widgets under m_Content, one for each entry in the given guest list, from
 * a prefab loaded from Resources by the widget class name. Initialize stores the list, creates the
 * widgets once, then PopulatePage pairs each widget with the guest at the same index and works out
 * its state. A widget selection is forwarded as OnViewGuest carrying that guest's static data.
 * Refresh redraws every widget without recomputing its state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Grand;

public class GuestBookListView : MonoBehaviour
{    
    /// <summary>
    /// View guest event hanlder.
    /// </summary>
    public event Action<GuestStaticData> OnViewGuest = (a) => { };

    [SerializeField]
    private GuestBookGuestTooltip m_Tooltip = null;

    [SerializeField]
    private RectTransform m_Content = null;

    /// <summary>
    /// Widget i in m_WidgetList displays entry i of this list.
    /// </summary>
    private List<GuestStaticData> m_GuestList = null;

    private List<GuestBookGuestWidget> m_WidgetList = new List<GuestBookGuestWidget>();

    /// <summary>
    /// Initializes the ui.
    /// </summary>
    /// <param name="guestList">Guest static data list.</param>
    public void Initialize(List<GuestStaticData> guestList)
    {
        m_GuestList = guestList;

        CreateWidgets();
        PopulatePage();
    }

    /// <summary>
    /// Clear all created widgets.
    /// </summary>
    private void ClearWidgets()
    {
        // Walks from the last widget down to the first and destroys each GameObject before the
        // list is emptied.
        for (int i = m_WidgetList.Count, iMax = 0; i > iMax; --i)
        {
            var widget = m_WidgetList[i - 1];
                        
            Destroy(widget.gameObject);
        }

        m_WidgetList.Clear();
    }

    /// <summary>
    /// Create list view widgets.
    /// </summary>
    private void CreateWidgets()
    {
        // widgets already created, don't create again
        if(0 < m_WidgetList.Count)
        {
            return;
        }

        ClearWidgets();

        var prefab = Resources.Load<GuestBookGuestWidget>(typeof(GuestBookGuestWidget).Name);
        if (null == prefab)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        // Without a content transform no widgets are created.
        if(m_Content)
        {
            for(int i = 0; i < m_GuestList.Count; i++)
            {
                var widget = Instantiate(prefab);
                widget.transform.SetParent(m_Content, false);
                widget.OnSelected += HandleGuestWidget_OnSelected;

                m_WidgetList.Add(widget);
            }
        }
    }

    /// <summary>
    /// Guest widget on selected event. Raise listview event.
    /// </summary>
    /// <param name="obj">Guest widget.</param>
    private void HandleGuestWidget_OnSelected(GuestBookGuestWidget obj)
    {
        OnViewGuest(obj.guestStaticData);
    }

    /// <summary>
    /// Get widget from widget list.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <returns>Returns guest book guest widget.</returns>
    private GuestBookGuestWidget GetWidget(int index)
    {
        // Returns null for any index outside the widget list.
        if (0 > index || m_WidgetList.Count <= index)
        {
            return null;
        }

        return m_WidgetList[index];
    }

    /// <summary>
    /// Populate guests inside the list.
    /// </summary>
    private void PopulatePage()
    {
        if(null == m_GuestList)
        {
            return;
        }

        var guestCount = m_GuestList.Count;
        var hotelLevel = ProgressionModel.Instance.currentHotelLevel;
        for (int i = 0; guestCount > i; ++i)
        {
            var guestWidget = GetWidget(i);            
            // Starts as Locked and upgrades only when the guest is unlocked and the hotel level
            // has reached its unlock floor. For example, with unlockFloor 5: at level 4 it stays
            // Locked; at level 5 with visitCount 0 it becomes Unlocked_Not_Visited; at level 5
            // with visitCount 2 it becomes Unlocked_Visited.
            var state = GuestBookGuestWidget.State.Locked;
            var guestId = m_GuestList[i].guestId;

            if(GuestData.IsGuestUnlocked(guestId))
            {
                var guestData = GuestData.Get(guestId);

                if(hotelLevel >= m_GuestList[i].unlockFloor)
                {
                    if(0 < guestData.visitCount)
                    {
                        state = GuestBookGuestWidget.State.Unlocked_Visited;
                    }
                    else
                    {
                        state = GuestBookGuestWidget.State.Unlocked_Not_Visited;
                    }
                }
            }

            // Initialize comes first so the Refresh triggered by the state setter sees the guest's
            // data.
            guestWidget.Initialize(m_GuestList[i], m_Tooltip);
            guestWidget.state = state;
        }
    }

    /// <summary>
    /// Refresh the list view.
    /// </summary>
    public void Refresh()
    {
        // Redraws each widget with the state it already holds; hotel level and visit counts are
        // not re-read here.
        for(int i = m_WidgetList.Count, iMax = 0; i > iMax; --i)
        {
            var widget = GetWidget((i - 1));

            if(null == widget)
            {
                continue;
            }
                        
            widget.Refresh();
        }
    }
}
