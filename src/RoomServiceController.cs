using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// A controller for the room service system.
/// 
/// The role of this controller is:
///     1. Maintain a list of room service indicators.
///     2. Show/hide indicators.
/// </summary>
public class RoomServiceController : MonoBehaviour
{
    // World canvas on which to place indicators
    [SerializeField]
    private Canvas m_WorldCanvas;

    // Reference to the room service overlay controller
    [SerializeField]
    private RoomServiceOverlayController m_RoomServerOverlayController;

    // Reference to the bonus reward controller
    [SerializeField]
    private BonusRewardController m_BonusRewardController;

    [SerializeField]
    private Transform m_OverviewCameraAnchor;

    // Maintain a dictionary of room ID to room service indicator
    private Dictionary<int, RoomServiceStatusIndicator> roomIndicators = new Dictionary<int, RoomServiceStatusIndicator>();

    /// <summary>
    /// Provide access to the worldCanvas
    /// </summary>
    public Canvas worldCanvas
    {
        get 
        {
            return this.m_WorldCanvas;
        }
    }

    /// <summary>
    /// Clears our indicator list, sets up the initialize room order system from scratch for a new hotel
    /// </summary>
    public void Initialize()
    {
        // Indicators are rebuilt for checked-in guests only; rooms with a guest who is not checked
        // in keep whatever state they already had.
        foreach (var roomPair in GuestRoom.GuestsInRooms)
        {
            // Ignore room
            int guestId = roomPair.Key;
            if (!GuestRoom.IsGuestCheckedIn(guestId))
            { continue; }

            OnGuestCheckedIn(guestId);
        }

        // Subscribe to order manager and guest room callbacks
        // for updating room service status icons.
        OrderManagerModel.OnNewOrderForGuest -= OnNewOrderForGuest;
        // Each subscription first removes the handler, so calling Initialize again for a new hotel
        // never doubles a callback.
        OrderManagerModel.OnNewOrderForGuest += OnNewOrderForGuest;

        OrderManagerModel.OnOrderForGuestUpdated -= OnOrderForGuestUpdated;
        OrderManagerModel.OnOrderForGuestUpdated += OnOrderForGuestUpdated;

        OrderManagerModel.OnOrderForGuestRemoved -= OnOrderForGuestRemoved;
        OrderManagerModel.OnOrderForGuestRemoved += OnOrderForGuestRemoved;

        GuestRoom.OnGuestCheckedIn -= OnGuestCheckedIn;
        GuestRoom.OnGuestCheckedIn += OnGuestCheckedIn;

        GuestRoom.OnGuestCheckingOut -= OnGuestCheckingOut;
        GuestRoom.OnGuestCheckingOut += OnGuestCheckingOut;

        GuestRoom.OnGuestCheckedOut -= OnGuestCheckedOut;
        GuestRoom.OnGuestCheckedOut += OnGuestCheckedOut;

        UnlockRoomManager.OnRoomUnlocked -= OnRoomUnlocked;
        UnlockRoomManager.OnRoomUnlocked += OnRoomUnlocked;

        // Subscribe to order overlay delivered event
        m_RoomServerOverlayController.GuestOrderDelivered -= OnGuestOrderDelivered;
        m_RoomServerOverlayController.GuestOrderDelivered += OnGuestOrderDelivered;

        m_RoomServerOverlayController.OverlayClosed -= OnOverlayClosed;
        m_RoomServerOverlayController.OverlayClosed += OnOverlayClosed;

        m_RoomServerOverlayController.OverlayOpened -= OnOverlayOpened;
        m_RoomServerOverlayController.OverlayOpened += OnOverlayOpened;

        // Initialize room service overlay
        m_RoomServerOverlayController.Initialize(this);

        // Update items counter if necessary
        Inventory.Instance.OnUpdate -= RefreshAllIndicators;
        Inventory.Instance.OnUpdate += RefreshAllIndicators;

        // Update indicator visibility state
        HUDElementsVisibilityManager.Instance.VisibilityChanged -= OnHUDVisiblityChanged;
        HUDElementsVisibilityManager.Instance.VisibilityChanged += OnHUDVisiblityChanged;
    }

    /// <summary>
    /// Clear out all status indicators
    /// </summary>
    public void ClearAllIndicators()
    {
        roomIndicators.Clear();
    }

    /// <summary>
    /// Handles syncing requests down to every indicator.
    /// </summary>
    /// <method>RefreshAllIndicators</method>
    public void RefreshAllIndicators()
    {
        // Update all items counters
        // NOTE: This will also match each indicator with the right request

        var slots = OrderManagerModel.Instance.GetOrderSlots();

        // Delivered slots are skipped so their reward icon is not overwritten by order progress.
        foreach(var order in slots)
        {
            if(order.isDelivered)
                continue;
            
            // Retrieve indicator and show it
            var indicator = indicatorForGuestId(order.order.guestId);
            // indicatorForGuestId returns null for a guest without a room, and such a slot is
            // skipped.
            if (indicator == null)
                continue;
            indicator.gameObject.SetActive(true);

            // A running deletion timer means the order is in recovery; its callback is a closure
            // and is lost on reload, so every refresh sets it again.
            if(order.deletionTimer.timeLeft != 0)
            {
                //This order was booted and is slowly coming back.
                indicator.ShowRecoveryStatus(order);
                //This timer callback needs to be reset every time the game loads.
                order.deletionTimer.SetOnComplete( (PersistentTimer timer) => {
                    OnOrderRecovered(order, indicator);
                });
            }
            else
            {
                indicator.ShowOrderStatus(calculateOrderProgress(order));
            }
        }
    }

    /// <summary>
    /// Adds a room service indicator to be associated with the specified room
    /// </summary>
    /// <method>AddStatusIndicator</method>
    /// <param name="roomId">(int) The ID of the room to associate the indicator with</param>
    /// <param name="indicator">(RoomServiceStatusIndicator) The indicator to be added</param>
    /// <returns>void</returns>
    public void AddStatusIndicator(int roomId, RoomServiceStatusIndicator indicator)
    {
        // Update indicator list
        roomIndicators[roomId] = indicator;

        // Subscribe to indicator events
        indicator.OrderStatusClicked -= OrderStatusClicked;
        // Removing before adding keeps one subscription per handler when the same indicator is
        // registered twice.
        indicator.CheckOutStatusClicked -= CheckOutStatusClicked;
        indicator.RewardStatusClicked -= CompleteOrder;

        indicator.OrderStatusClicked += OrderStatusClicked;
        indicator.CheckOutStatusClicked += CheckOutStatusClicked;
        indicator.RewardStatusClicked += CompleteOrder;

        // Retrieve room and hide indicator if it's not unlocked
        IRoomController room = GuestRoom.RoomById(roomId);
        if (null != room)
        {
            UnlockRoomManager unlockController = room.roomTransform.GetComponent<UnlockRoomManager>();
            // Only an unlocked room shows its indicator at once; locked rooms and unknown room IDs
            // fall through and hide it until OnRoomUnlocked.
            if (UnlockRoomManager.UnlockState.UNLOCKED == unlockController.currentState)
            {
                indicator.gameObject.SetActive(true);
                return;
            }
        }

        indicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Summation of individual item quantities in terms of percentage
    /// </summary>
    /// <method>calculateOrderProgress</method>
    /// <param name="order">(OrderSlot) The order to calculate progress for</param>
    /// <returns>(float) 0 to 1 percentage value</returns>
    private float calculateOrderProgress(OrderSlot order)
    {
        int itemTotal = 0;
        int itemMade = 0;

        // Each item counts at most its requested quantity, so surplus stock of one item can't hide
        // a shortage of another.
        for(int i = 0; i < order.order.items.Count; i++)
        {
            //Cap each item to the amount requested.
            int reqQ = order.order.items[i].Quantity;
            int curQ = Inventory.Instance.GetItemQuantity(order.order.items[i].Item);
            if (curQ > reqQ)
            {
                curQ = reqQ;
            }

            itemMade += curQ;
            itemTotal += reqQ;
        }
            
        // Example: requests 3 milk and 2 towels with 5 milk and 1 towel in stock give (3 + 1) / (3
        // + 2) = 0.8. An order with no items divides 0 by 0 and yields NaN.
        return (float)itemMade / (float)itemTotal;
    }

    /// <summary>
    /// Returns the Order for a given Guest ID
    /// </summary>
    /// <method>orderForGuest</method>
    /// <param name="guestId">(int) The guest ID to check for</param>
    /// <returns>(OrderSlot) The resulting group order for that guest, if any. Returns null if no order was found.</returns>
    private OrderSlot orderForGuest(int guestId)
    {
        var groupOrders = OrderManagerModel.Instance.GetOrderSlots();

        // Returns the first slot for this guest, or null when the guest has no order.
        return groupOrders.FirstOrDefault(x => {return x.order.guestId == guestId;} );
    }

    /// <summary>
    /// Get the guest ID associated with the given room service status indicator.
    /// </summary>
    /// <method>GuestIdForIndicator</method>
    /// <param name="indicator">(RoomServiceStatusIndicator) The indicator to check for</param>
    /// <returns>(int) The associated guest ID</returns>
    private int GuestIdForIndicator(RoomServiceStatusIndicator indicator)
    {
        // Extract first kvp whose indicator reference equals provided indicator
        int roomId = roomIndicators.First(
            kvp => kvp.Value == indicator
        ).Key;

        // Find guest ID for given room ID
        return GuestRoom.GuestIdForRoom(roomId);
    }

    /// <summary>
    /// Show the order overlay for the guest associated with the provided room service status indicator.
    /// </summary>
    /// <method>OrderStatusClicked</method>
    /// <param name="indicator">(RoomServiceStatusIndicator) The status indicator that was clicked, usually the speech-bubble-with-hearts sprite</param>
    private void OrderStatusClicked(RoomServiceStatusIndicator indicator)
    {
        // Find guest ID for given indicator
        int guestId = GuestIdForIndicator(indicator);

        // Retrieve order associated with current guest
        OrderSlot order = orderForGuest(guestId);

        // Initialize overlay and open it
        this.m_RoomServerOverlayController.Show(order);
    }
    
    /// <summary>
    /// Confirm the checkout associated with the provided room service status indicator.
    /// </summary>
    /// <method>CheckOutStatusClicked</method>
    /// <param name="indicator">(RoomServiceStatusIndicator) The status indicator that was clicked, usually the checkOut sprite</param>
    private void CheckOutStatusClicked(RoomServiceStatusIndicator indicator)
    {
        int guestId = GuestIdForIndicator(indicator);
        GuestRoom.ConfirmCheckout(guestId);
    }

    /// <summary>
    /// Returns the associated status indicator for a given guest ID.
    /// </summary>
    /// <method>indicatorForGuestId</method>
    /// <param name="guestId">(int) The guest ID to fetch the indicator for</param>
    /// <returns>(RoomServiceStatusIndicator) Returns the resulting indicator, or null if one was not found.</returns>
    private RoomServiceStatusIndicator indicatorForGuestId(int guestId)
    {
        GuestRoom result = null;
        if (!GuestRoom.GuestsInRooms.TryGetValue(guestId, out result))
            return null;

        var roomId = result.roomId;
        // The dictionary indexer throws if the guest's room has no registered indicator.
        var indicator = this.roomIndicators[roomId];
        return indicator;
    }

    /// <summary>
    /// Activate the alpha indicators for the room that just became "unlocked"
    /// </summary>
    /// <method>OnRoomUnlocked</method>
    /// <param name="urm">(UnlockRoomManager) An unlock room configuration to resolve the room by</param>
    /// <returns>void</returns>
    private void OnRoomUnlocked(UnlockRoomManager urm)
    {

        RoomServiceStatusIndicator rssiValue = null;
        if (!roomIndicators.TryGetValue(urm.roomLocalId, out rssiValue))
        {
            // This handles an unlock for a room that has no indicator; it is logged and the room
            // lighting is left as it is.
            Debug.LogWarning("Invalid room/mill id = " + urm.roomLocalId + " type = " + urm.roomType);
            return;
        }
        rssiValue.gameObject.SetActive(true);

        RoomMeshController roomMeshController = urm.GetComponent<RoomMeshController>();
        if (roomMeshController)
        {
            // A newly unlocked room has no guest yet, so it starts dark; OnNewOrderForGuest lights
            // it.
            roomMeshController.DarkenRoom(true);
        }
    }

    /// <summary>
    /// Handler for when a guest checks in
    /// </summary>
    /// <method>OnGuestCheckedIn</method>
    /// <param name="guestId">(int) The guest ID that checked in</param>
    /// <returns>void</returns>
    private void OnGuestCheckedIn(int guestId)
    {
        var groupOrders = OrderManagerModel.Instance.GetOrderSlots();
        
        foreach (var order in groupOrders)
        {
            if (order.order.guestId != guestId)
            {
                continue;
            }

            // Fill in rest of indicator
            OnNewOrderForGuest(order);
        }
    }

    /// <summary>
    /// Handler for when a guest checks out
    /// </summary>
    /// <method>OnGuestCheckedOut</method>
    /// <param name="guestId">(int) The guest ID that checked out</param>
    /// <returns>void</returns>
    private void OnGuestCheckedOut(int guestId)
    {
        // Retrieve indicator
        var indicator = indicatorForGuestId(guestId);

        // Extract payout from hidden contract reward
        GuestRoom room = GuestRoom.GuestsInRooms[guestId];
        if (null != room)
        {
            int contractReward = room.contractReward;
            // The contract reward is paid out on checkout alongside the collection animation, with
            // zero XP shown.
            indicator.ShowRewardCollection(contractReward, 0);
            Currency.Instance.AddSoft1(contractReward, Currency.CoinSourceType.GuestRoomContractReward, true);
        }
        
        // Update indicator graphics
        indicator.HideOrderStatus();
        indicator.ShowCheckoutStatus(false);

        // Update overall lighting
        IRoomController roomController = GuestRoom.RoomById(room.roomId);
        RoomMeshController roomMeshController = roomController.roomTransform.GetComponent<RoomMeshController>();
        roomMeshController.DarkenRoom(true);
    }

    /// <summary>
    /// Handler for claiming a room service reward
    /// </summary>
    /// <method>CompleteOrder</method>
    /// <param name="indicator">(RoomServiceStatusIndicator) The room service status indicator this order belongs to</param>
    /// <returns>void</returns>
    private void CompleteOrder(RoomServiceStatusIndicator indicator)
    {
        int guestId = GuestIdForIndicator(indicator);

        var orderSlot = orderForGuest(guestId);
        if (null == orderSlot)
        {
            return;
        }

        // Bonus details are updated before the served count changes.
        m_BonusRewardController.UpdateDetails(guestId);

        // Pre-calculate filled amount
        GuestData guestData = GuestData.Get(guestId);
        // The count is taken before ordersServed changes it, so the fill animation queued below
        // shows this one-based value.
        int ordersNowServed = guestData.orderServedSinceLastBonus + 1;

        //Process order rewards ( gold/xp ).
        guestData.ordersServed(ordersNowServed);

        //Present updates to indicator.
        indicator.ShowRewardCollection(orderSlot.order.gold, orderSlot.order.xp);
        indicator.HideOrderStatus();

        // The presentation queue runs the slider when its turn comes, and holds later items until
        // OnSequenceCompleted fires through the add and remove delegates.
        PresentationQueue.Instance.Queue(
            () => {
                // Show bonus reward interface and allow zero ordersServed event to hit it
                m_BonusRewardController.GetComponent<UIElementSlider>().Show(
                    true, 
                    true, 
                    () => {
                        m_BonusRewardController.SetFill(ordersNowServed, true, true);
                    });
            }, 
            (Action handler) => {
                m_BonusRewardController.OnSequenceCompleted += handler;
            }, 
            (Action handler) => {
                m_BonusRewardController.OnSequenceCompleted -= handler;
            }
        );
          
        //See how many orders we need before a bonus reward.
        GuestStaticData data = GuestStaticData.Get(guestId);
        // Level data is read for level + 1.
        GuestLevelStaticData levelData = data.GetLevelData(guestData.level + 1); //+1 because we are after server is called.

        //bonusCount of ZERO means it is INFINITE
        int orderServedForBonus = levelData.bonusCount;

        TrackOrderDelivery(orderSlot.order);

        GameTracker.TrackBonusRewardProgress(ProgressionModel.Instance.currentLevel, guestId, orderServedForBonus, guestData.orderServedSinceLastBonus);

        //At the max reset it to zero.
        if(guestData.orderServedSinceLastBonus == orderServedForBonus) 
        {
            guestData.ordersServed(0);
        }

        // Tell order manager that current order has been fulfilled and replace it right away with another order
        // NOTE: Replacing the order right away is necessary in order to have all of the order lists in sync
        // with ALL of the room mail indicators.
        OrderManagerModel orderManager = OrderManagerModel.Instance;
        // The slot is fulfilled and refilled in one step, so the order lists and room indicators
        // stay matched.
        orderManager.OrderFulfilled(orderSlot);
        orderManager.CreateOrderForSlot(orderSlot, guestId, false);

        // Dispatch tutorial event
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ORDERED_FILLED);
    }

    /// <summary>
    /// Track the completion of the order - if it's for our tutorial.
    /// </summary>
    /// <method>TrackOrderDelivery</method>
    /// <param name="order">(Order) The order that was delivered</param>
    /// <returns>void</returns>
    private void TrackOrderDelivery(Order order)
    {
        if (null == order)
        {
            return;
        }

        // The tracked level is one less than the current progression level.
        int level = ProgressionModel.Instance.currentLevel - 1;
        int id = (int)order.uniqueId;

        // Example: order 1 reports "TeachDeliver1"; order 7 at current level 3 reports
        // "DeliverLoop2" with stage 17 through the level 2 row.
        string name = id <= 2 ? "TeachDeliver" + id : "DeliverLoop" + level;
        string description = 
            1 == id ? "Successfully delivers order 1 and receives gift" : 
            2 == id ? "Delivers produced milk" : 
            6 == id ? "Successfully delivers order for cream, order 6" : 
            8 == id ? "Successfully delivers order for towel, order 8" :
            "Complete order " + id;

        // IDs are checked before levels, so the listed orders keep their fixed stage at any level;
        // anything unmatched reports -1.
        int stage =         
            1 == id ? 5 :           // Order gifted
            2 == id ? 7 :           // Produced milk delivered
            4 == id ? 12 :          // Order for cream created
            6 == id ? 16 :          // Order for cream fulfilled
            8 == id ? 21 :          // Order for towel fulfilled
            1 == level ? 13 :
            2 == level ? 17 :
            3 == level ? 22 :
            4 == level ? 32 :
            -1;

        GameTracker.TrackFunnel(name, stage, description, 0, false);
    }

    /// <summary>
    /// Handler for when a guest checks out
    /// </summary>
    /// <method>OnGuestCheckingOut</method>
    /// <param name="guestId">(int) The guest ID that checked out</param>
    /// <returns>void</returns>
    private void OnGuestCheckingOut(int guestId)
    {
        var indicator = indicatorForGuestId(guestId);
        indicator.ShowCheckoutStatus(true);
        var checkoutTimer = GuestRoom.CheckOutTimerForGuest(guestId);

        //The guest can checkout if they don't have cream for their tea.
        if(!checkoutTimer.Started)
        {
            indicator.HideOrderStatus();
        }
    }

    /// <summary>
    /// Handler for a new order coming in for a guest
    /// </summary>
    /// <method>OnNewOrderForGuest</method>
    /// <param name="orderSlot">(OrderSlot) The order for the given guest</param>
    /// <returns>void</returns>
    private void OnNewOrderForGuest(OrderSlot orderSlot)
    {
        var indicator = indicatorForGuestId(orderSlot.order.guestId);

        // Delivered wins over recovery, and recovery wins over progress, as in
        // RefreshAllIndicators.
        if(orderSlot.isDelivered)
        {
            //Make a reward icon ready for picking up.
            indicator.ShowRewardStatus();
        }
        else if(orderSlot.deletionTimer.timeLeft > 0)
        {
            //This order was booted and is slowly coming back.
            indicator.ShowRecoveryStatus(orderSlot);
            //This timer callback needs to be reset every time the game loads.
            orderSlot.deletionTimer.SetOnComplete( (PersistentTimer timer) => {
                OnOrderRecovered(orderSlot, indicator);
            });
        }
        else
        {
            indicator.ShowOrderStatus(calculateOrderProgress(orderSlot));
        }

        // Update overall lighting
        int roomId = GuestRoom.RoomIdforGuest(orderSlot.order.guestId);
        IRoomController roomController = GuestRoom.RoomById(roomId);
        RoomMeshController roomMeshController = roomController.roomTransform.GetComponent<RoomMeshController>();
        // A room with a live order is lit; checkout and unlock darken it again.
        roomMeshController.DarkenRoom(false);
    }

    /// <summary>
    /// Handler for when the user has collected an order item
    /// </summary>
    /// <method>OnGuestOrderDelivered</method>
    /// <param name="order">(Order) The provided order that's been delivered</param>
    /// <returns>void</returns>
    private void OnGuestOrderDelivered(Order order)
    {
        // Update the indicator to have "gold circle" status
        var indicator = indicatorForGuestId(order.guestId);
        // A guest without a room gets no tracking and no icon change.
        if (indicator != null)
        {
            GameTracker.TrackOrderRewardAvail(ProgressionModel.Instance.currentLevel, order.guestId, (int)order.uniqueId, order.xp, order.gold);
            indicator.ShowRewardStatus();
        }
    }

    /// <summary>
    /// Activates the alpha indicators for the currently active/open room
    /// </summary>
    /// <method>OnOverlayOpened</method>
    /// <returns>void</returns>
    void OnOverlayOpened()
    {
        // Put the room controller into overview mode ( applies interaction logic ).
        HotelTouchManager.Instance.OnAutoPanCameraCompleted += EngageOverviewScreenMode;
        HotelTouchManager.Instance.PanCameraToTarget(m_OverviewCameraAnchor, false, 0, false, HotelTouchManager.ViewMode.HOTEL);

        // Notify indicators of overlay status
        foreach (var kvp in this.roomIndicators)
        {
            kvp.Value.OverlayActivated();
        }

        // Notify resource icon manager of overlay status
        ResourceIconsManager.Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Deactivates the alpha indicators for the currently active/open room
    /// </summary>
    /// <method>OnOverlayClosed</method>
    /// <returns>void</returns>
    void OnOverlayClosed()
    {
        // Level 1 is the tutorial level, so this funnel step is sent only there.
        if (1 == ProgressionModel.Instance.currentLevel)
        {
            // Send an "Exit Order" funnel after closing the order screen (during the tutorial)
            GameTracker.TrackFunnel("ExitOrder", 23, "Exit from order screen (to get to lobby)", 36, true);
        }

        // Notify resource icon manager of overlay status
        ResourceIconsManager.Instance.gameObject.SetActive(true);

        // Notify indicators of overlay status
        foreach (var kvp in this.roomIndicators)
        {
            kvp.Value.OverlayDeactivated();
        }

        // Take the hotel out of overview mode ( rollback interaction logic ).
        HotelTouchManager.Instance.EndOverviewScreen();
    }

    /// <summary>
    /// Called when the list of orders is updated
    /// </summary>
    /// <method>OnOrderForGuestUpdated</method>
    /// <returns>void</returns>
    private void OnOrderForGuestUpdated(int guestId)
    {
    }

    /// <summary>
    /// Called when the order for a guest is removed
    /// </summary>
    /// <method>OnOrderForGuestRemoved</method>
    /// <returns>void</returns>
    private void OnOrderForGuestRemoved(int guestId)
    {
        var indicator = indicatorForGuestId(guestId);
        indicator.HideOrderStatus();
    }

    /// <summary>
    /// Toggle indicator canvas visibility based on the vizualizer level.
    /// </summary>
    private void OnHUDVisiblityChanged(HUDElementsVisibilityManager.VisibilityMode mode)
    {
        // These modes hide the world canvas with every indicator on it; all others show it.
        if (HUDElementsVisibilityManager.VisibilityMode.DECO_ROOM == mode
            || HUDElementsVisibilityManager.VisibilityMode.ROOM_SELECTION == mode
            || HUDElementsVisibilityManager.VisibilityMode.OVERVIEW == mode
            || HUDElementsVisibilityManager.VisibilityMode.NONE_VISIBLE == mode
            || HUDElementsVisibilityManager.VisibilityMode.KITCHEN == mode
            || HUDElementsVisibilityManager.VisibilityMode.MYSTERY_BOX == mode)
        {
            // Hide indicators
            m_WorldCanvas.GetComponent<Canvas>().enabled = false;
        }
        else
        {
            // Show indicators
            m_WorldCanvas.GetComponent<Canvas>().enabled = true;
        }
    }

    /// <summary>
    /// Once we get the all clear from the camera, we can move into overview mode.
    /// </summary>
    private void EngageOverviewScreenMode()
    {
        HotelTouchManager.Instance.OnAutoPanCameraCompleted -= EngageOverviewScreenMode;
        HotelTouchManager.Instance.BeginOverviewScreen();
    }

    private void OnOrderRecovered(OrderSlot order, RoomServiceStatusIndicator indicator)
    {
        // Recovery is over, so the order's progress is shown and highlighted.
        indicator.ShowOrderStatus(calculateOrderProgress(order));
        indicator.ShowHighlight(true);
        // The completion callback is cleared and the order list saved, so a recovered order is not
        // handled twice.
        order.deletionTimer.SetOnComplete(null);
        OrderManagerModel.Save();
        m_RoomServerOverlayController.ShowOrderDetails();
    }
}
