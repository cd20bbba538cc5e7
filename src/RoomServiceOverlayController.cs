/*
 * Drives the room-service overlay, where the player inspects a guest's order and sends the bellhop
 * to deliver it. Show opens the canvas with slide-in tweens and fills either the order view
 * (items, stock counts, rewards) or the recovery view for an order whose deletion timer is
 * running. Closing slides the panels out, and only the tween callbacks hide the canvas and raise
 * OverlayClosed. A delivery starts once the order's items are in stock or the missing ones are
 * bought with premium currency. Two timers then split the bellhop's trip: the order counts as
 * delivered halfway, and the bellhop becomes free again at the end. selectedOrder is the order on
 * screen and deliveringOrder is the one in transit, and the deliver button stays disabled until
 * the bellhop returns.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomServiceOverlayController : MonoBehaviour
{
    #region DELEGATES

    /// <summary>
    /// Raised from the order panel's slide-out completion, so listeners learn of the close only
    /// after the animation ends.
    /// </summary>
    public delegate void ClosedOverlay();
    public event ClosedOverlay OverlayClosed;
    /// <summary>
    /// Raised at the end of every Show call that switches to a new order, including switches made
    /// while the overlay is already open.
    /// </summary>
    public delegate void OpenedOverlay();
    public event OpenedOverlay OverlayOpened;

    #endregion

    #region PRIVATE_SERIALIZED_FIELDS

    [SerializeField] private TMP_Text roomNumber;
    [SerializeField] private GameObject resourcesPanel;
    /// <summary>
    /// One slot per item position. ShowOrderDetails fills the first items.Count entries and hides
    /// the rest up to index 5, so the array needs at least six entries and an order at most six
    /// items.
    /// </summary>
    [SerializeField] private GameObject[] orderResourceSlot;
    [SerializeField] private Color32 sufficientResources;
    [SerializeField] private Color32 insufficientResources;
    [SerializeField] private TMP_Text rewardCoins;
    [SerializeField] private TMP_Text rewardXP;
    [SerializeField] private BellhopController bellhopController;
    [SerializeField] private Image bellhop;
    [SerializeField] private Image deliveryProgress;
    [SerializeField] private GameObject deliverySign;
    [SerializeField] private Button deliverButton;
    [SerializeField] private GameObject overlayMask;
    [SerializeField] private GameObject OrderDetailsPanel;
    [SerializeField] private GameObject BellhopPanel;
    [SerializeField] private TimerDisplay recoveryTimer;
    [SerializeField] private TMP_Text speedupCost;
    [SerializeField] private DeleteRefreshPopup popup;
    [SerializeField] private BonusRewardController bonusReward;

    #endregion

    private Canvas m_Canvas;
    /// <summary>
    /// deliveryTimer fires at half the trip to mark the order delivered, and bellhopReturnTimer
    /// runs for the whole trip and frees the bellhop. Both are null while no delivery is in
    /// progress.
    /// </summary>
    private PersistentTimer deliveryTimer;
    private PersistentTimer bellhopReturnTimer;
    /// <summary>
    /// selectedOrder is the order shown in the overlay and is null when it is closed.
    /// deliveringOrder is the order the bellhop carries and is non-null from StartDelivery until
    /// BellhopAvailable.
    /// </summary>
    private OrderSlot selectedOrder;
    private OrderSlot deliveringOrder;
    /// <summary>
    /// Start records the panels' designed anchored positions here. Slide-ins tween back to them
    /// from x = 0, which serves as the hidden position.
    /// </summary>
    private Vector2 bellhopStartPosition = Vector2.zero;
    private Vector2 orderStartPosition = Vector2.zero;
    private RectTransform bellhopRect;
    private RectTransform orderRect;
    
    [SerializeField] private BuyMissingResourcesPopup missingResourcesPopupPrefab;
    private RoomServiceController roomServiceController;
    [SerializeField] private GameObject[] orderDetailsElements;
    [SerializeField] private GameObject[] recoveryDetailsElements;

    /// <summary>
    /// Starts with an empty handler, so OrderDeliveryCompleted can invoke it without a null check.
    /// </summary>
    public event Action<Order> GuestOrderDelivered = a => { };

    /// <summary>
    /// Must be called before a refresh is confirmed, because the confirm handler in RefreshOrder
    /// calls back into this controller.
    /// </summary>
    public void Initialize(RoomServiceController _roomServiceController)
    {
        roomServiceController = _roomServiceController;
    }
    
    /// <summary>
    /// Show reads m_Canvas and the rects cached here, so it has to run after Start.
    /// </summary>
    private void Start()
    {
        m_Canvas = GetComponent<Canvas>();
        m_Canvas.enabled = false;
        bellhopRect = BellhopPanel.GetComponent<RectTransform>();
        bellhopStartPosition = bellhopRect.anchoredPosition;
        orderRect = OrderDetailsPanel.GetComponent<RectTransform>();
        orderStartPosition = orderRect.anchoredPosition;
    }

    public void Show(OrderSlot order)
    {
        // Reselecting the order already shown does nothing, so the panels don't slide again and
        // OverlayOpened isn't raised twice.
        if (selectedOrder == order)
        {
            return;
        }

        // The opening effects run only when the canvas is hidden. Switching orders while the
        // overlay is open just refreshes the content.
        if (!m_Canvas.enabled)
        {
            m_Canvas.enabled = true;
            overlayMask.SetActive(true);
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ORDER_BOARD);
            
            SlideInOrderDetails();
            SlideInBellhopPanel();
            bonusReward.GetComponent<UIElementSlider>().Show(true);
        }

        selectedOrder = order;
        // Looks up the guest's room so the overlay can be titled with that room's localized name.
        int roomId = GuestRoom.GuestsInRooms[selectedOrder.order.guestId].roomId;
        string roomNameKey = RoomStaticData.Get(roomId).nameKey;
        roomNumber.text = TextManager.Instance.GetText(roomNameKey);
        
        bonusReward.UpdateDetails(order.order.guestId);

        // A deletion timer with time left means the order was refreshed away and is waiting to
        // come back, so the recovery view is shown instead of the items.
        if (order.deletionTimer.timeLeft == 0)
        {
            ShowOrderDetails();
        }
        else
        {
            ShowRecoveryDetails();
        }

        if (OverlayOpened != null)
        {
            OverlayOpened();
        }

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ORDER_DESC_SHOWED);
    }

    private void ShowRecoveryDetails()
    {
        SetVisible(orderDetailsElements, false);
        SetVisible(recoveryDetailsElements, true);
    }

    /// <summary>
    /// Can also be called from outside. With no selectedOrder it only toggles the two element
    /// groups and fills nothing.
    /// </summary>
    public void ShowOrderDetails()
    {
        SetVisible(recoveryDetailsElements, false);
        SetVisible(orderDetailsElements, true);

        // Before the tutorial end level, the first order-detail element stays hidden.
        if (ProgressionModel.Instance.IsBeforeTutorialEndLevel())
        {
            orderDetailsElements[0].SetActive(false);
        }

        if (selectedOrder == null) return;

        int i;
        for (i = 0; i < selectedOrder.order.items.Count; i++)
        {
            GameObject slot = orderResourceSlot[i];
            ItemWithQuantity<int> item = selectedOrder.order.items[i];

            slot.gameObject.SetActive(true);
            slot.transform.FindChild("ResourceImage").GetComponentInChildren<Image>().sprite = (Sprite)GameConfig.Instance.products[item.Item]["icon"];
            slot.GetComponent<DraggableProductTooltipTrigger>().id = item.Item;

            int neededAmount = item.Quantity;
            int currentAmount = Inventory.Instance.GetItemQuantity(item.Item);

            // With 3 in stock and 5 needed, the slot reads "3/5", gets the insufficient colour and
            // has no tick mark. At 5 or more it gets the sufficient colour and the tick.
            string format = currentAmount + "/" + neededAmount;
            Color32 colour = sufficientResources;

            GameObject tick = slot.transform.FindChild("TickMark").gameObject;

            if (currentAmount < neededAmount)
            {
                colour = insufficientResources;
                tick.SetActive(false);
            }
            else
            {
                tick.SetActive(true);
            }

            slot.GetComponent<Image>().color = colour;

            // A slot may carry either a TextMeshPro label or a legacy Text label, and the TMP one
            // is used when present.
            if (slot.GetComponentInChildren<TMP_Text>())
                slot.GetComponentInChildren<TMP_Text>().text = String.Format(format, (currentAmount < neededAmount) ? "red" : "black");
            else
                slot.GetComponentInChildren<Text>().text = String.Format(format, (currentAmount < neededAmount) ? "red" : "black");
        }

        // Continues from the first unused slot, which hides leftovers from an earlier, longer
        // order.
        for (; i < 6; i++)
        {
            orderResourceSlot[i].SetActive(false);
        }

        rewardCoins.text = Mathf.Floor(selectedOrder.order.gold).ToString();
        rewardXP.text = Mathf.Floor(selectedOrder.order.xp).ToString();
        // While a delivery is underway, the bellhop image is hidden and the delivery sign is shown
        // instead.
        bellhop.enabled = deliveringOrder == null;
        deliverySign.gameObject.SetActive(deliveringOrder != null);
    }

    private void SetVisible(GameObject[] elements, bool visible)
    {
        int cnt = elements.Length;
        for (int i = 0; i < cnt; i++)
        {
            elements[i].SetActive(visible);
        }
    }

    /// <summary>
    /// Clearing selectedOrder lets the same order be shown again later. The canvas stays enabled
    /// until the bellhop slide-out finishes.
    /// </summary>
    public void onCloseButtonClicked()
    {
        selectedOrder = null;

        if (RoomServiceStatusIndicator.currentSelected != null)
            RoomServiceStatusIndicator.currentSelected.ShowHighlight(false);

        SlideOutOrderDetails();
        SlideOutBellhopPanel();
        bonusReward.GetComponent<UIElementSlider>().Show(false);
    }

    private void SlideInOrderDetails()
    {
        // Snaps the panel to x = 0, the hidden position, then tweens it back to the position
        // cached in Start over 0.5 seconds.
        orderRect.anchoredPosition = new Vector2(0F, orderRect.anchoredPosition.y);
        OrderDetailsPanel.SetActive(true);
        orderRect.DOAnchorPos(orderStartPosition, 0.5F).SetEase(Ease.InOutBack, 1F).OnComplete(() => {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOMSERVICE_VIEW_SLIDED_IN);
        });
    }

    private void SlideOutOrderDetails()
    {
        Vector2 hiddenPosition = new Vector2(0F, orderRect.anchoredPosition.y);
        // The panel is deactivated and OverlayClosed is raised only once the tween completes.
        orderRect.DOAnchorPos(hiddenPosition, 0.5F).SetEase(Ease.InBack, 1F).OnComplete(() => {
            OrderDetailsPanel.SetActive(false);
            if (OverlayClosed != null)
            {
                OverlayClosed();
            }
        });
    }


    private void SlideInBellhopPanel()
    {
        bellhopRect.anchoredPosition = new Vector2(0F, bellhopRect.anchoredPosition.y);
        BellhopPanel.SetActive(true);
        bellhopRect.DOAnchorPos(bellhopStartPosition, 0.5F).SetEase(Ease.InOutBack, 1F);
    }

    private void SlideOutBellhopPanel()
    {
        Vector2 hiddenPosition = new Vector2(0F, bellhopRect.anchoredPosition.y);
        // This completion restores the rest of the closed state: the canvas and mask are turned
        // off and the HUD is set back to all visible.
        bellhopRect.DOAnchorPos(hiddenPosition, 0.5F).SetEase(Ease.InBack, 1F).OnComplete(() =>{
            BellhopPanel.SetActive(false);
            m_Canvas.enabled = false;
            overlayMask.SetActive(false);
            HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOMSERVICE_VIEW_SLIDED_OUT);
        });
    }

    public void onDeliveryClicked()
    {
        // Passed to IsReadyToBeFilled and later handed to the purchase popup as its product list.
        List<ItemWithQuantity<int>> items = new List<ItemWithQuantity<int>>();

        if (selectedOrder.order.IsReadyToBeFilled(items))
        {
            StartDelivery();
        }
        else
        {
            // Before the tutorial end level no purchase is offered. The failure is shown and
            // tracked with the item and missing count for each of six positions.
            if (ProgressionModel.Instance.IsBeforeTutorialEndLevel())
            {
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100.0f, 2.0f);
                GameTracker.TrackOrderCompleteFail(
                    ProgressionModel.Instance.currentLevel,
                    selectedOrder.order.guestId,
                    (int)selectedOrder.order.uniqueId,
                    selectedOrder.order.GetItem(0).Item,
                    selectedOrder.order.GetMissingCount(0),
                    selectedOrder.order.GetItem(1).Item,
                    selectedOrder.order.GetMissingCount(1),
                    selectedOrder.order.GetItem(2).Item,
                    selectedOrder.order.GetMissingCount(2),
                    selectedOrder.order.GetItem(3).Item,
                    selectedOrder.order.GetMissingCount(3),
                    selectedOrder.order.GetItem(4).Item,
                    selectedOrder.order.GetMissingCount(4),
                    selectedOrder.order.GetItem(5).Item,
                    selectedOrder.order.GetMissingCount(5),
                    selectedOrder.order.poolId);
            }
            else if (missingResourcesPopupPrefab == null)
            {
                FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100.0f, 2.0f);
            }
            else
            {
                GameObject obj = PopUpController.Instance.ShowPopup(missingResourcesPopupPrefab.gameObject);
                // If the popup controller returns no object, the same not-enough-resources text is
                // shown instead.
                if (obj == null)
                {
                    FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_resources"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100.0f, 2.0f);
                }
                else
                {
                    BuyMissingResourcesPopup popup = obj.GetComponent<BuyMissingResourcesPopup>();
                    popup.InitializeWithProducts(items);
                    popup.OnConfirm += (int premiumCost) =>
                    {
                        // The handler checks the balance itself. With too little premium currency,
                        // the popup stays open and a message is shown.
                        if (Currency.Instance.PremiumCurrency >= premiumCost)
                        {
                            Currency.Instance.DeductPremium(premiumCost, Currency.GemSpendType.MissingResources_OrderDeliveryStarted);
                            PopUpController.Instance.DismissPopup();
                            StartDelivery();
                        }
                        else
                        {
                            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), 100.0f, 2.0f);
                        }
                    };

                    // Closing without buying records the failed attempt before dismissing the
                    // popup.
                    popup.OnClose += () =>
                    {
                        GameTracker.TrackOrderCompleteFail(
                            ProgressionModel.Instance.currentLevel,
                            selectedOrder.order.guestId,
                            (int)selectedOrder.order.uniqueId,
                            selectedOrder.order.GetItem(0).Item,
                            selectedOrder.order.GetMissingCount(0),
                            selectedOrder.order.GetItem(1).Item,
                            selectedOrder.order.GetMissingCount(1),
                            selectedOrder.order.GetItem(2).Item,
                            selectedOrder.order.GetMissingCount(2),
                            selectedOrder.order.GetItem(3).Item,
                            selectedOrder.order.GetMissingCount(3),
                            selectedOrder.order.GetItem(4).Item,
                            selectedOrder.order.GetMissingCount(4),
                            selectedOrder.order.GetItem(5).Item,
                            selectedOrder.order.GetMissingCount(5),
                            selectedOrder.order.poolId);
                        PopUpController.Instance.DismissPopup();
                    };
                }
            }

        }
    }
    private void StartDelivery()
    {
        int roomId = GuestRoom.RoomIdforGuest(selectedOrder.order.guestId);
        IRoomController room = GuestRoom.RoomById(roomId);

        WaypointTarget target = room.roomTransform.GetComponent<WaypointTarget>();
        // A missing waypoint target or waypoint stops the delivery before any state changes,
        // leaving the order selected and the deliver button enabled.
        if (target == null)
        {
            Debug.LogWarning("Missing waypoint target for room = " + room.roomId);
            return;
        }
        Waypoint waypoint = target.waypoint;
        if (waypoint == null)
        {
            Debug.LogWarning("Missing waypoint with name = " + target.targetName);
            return;
        }
        
        // The button stays disabled until BellhopAvailable, which keeps a second delivery from
        // starting while this one is in transit.
        deliverButton.enabled = false;
        deliveringOrder = selectedOrder;
        OrderManagerModel.Instance.DeliverOrder(deliveringOrder);
        
        // For a 20-second trip, the order is delivered at 10 seconds and the bellhop is free again
        // at 20.
        float duration = bellhopController.DeliverOrder(waypoint);
        Debug.Log("Delivering duration " + duration);
        
        deliveryTimer = new PersistentTimer();
        deliveryTimer.SetOnComplete(OrderDeliveryCompleted);
        deliveryTimer.BeginCountdown(duration / 2f);
        
        bellhopReturnTimer = new PersistentTimer();
        bellhopReturnTimer.SetOnComplete(BellhopAvailable);
        bellhopReturnTimer.BeginCountdown(duration);
        // Relies on RoomServiceStatusIndicator.currentSelected being set, as it is after an
        // indicator's order status is clicked.
        RoomServiceStatusIndicator.currentSelected.ShowDeliveryStatus();

        // i holds the item count and j walks the items, logging each spent item.
        for (int i = selectedOrder.order.items.Count, j = 0; j < i; j++)
        {
            ItemWithQuantity<int> item = selectedOrder.order.items[j];
            GameTracker.TrackItemSpend(
                ProgressionModel.Instance.currentLevel,
                item.Item,
                item.Quantity,
                "DeliveryClicked",
                1000,
                selectedOrder.order.poolId,
                (int)selectedOrder.order.uniqueId);
        }
        
        // Cleared before closing so the overlay no longer refers to the order now in transit.
        selectedOrder = null;
        onCloseButtonClicked();
        
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOMSERVICE_STARTED);
    }

    /// <summary>
    /// Runs at the trip's midpoint and tells listeners the guest has the order. The bellhop stays
    /// busy until BellhopAvailable.
    /// </summary>
    private void OrderDeliveryCompleted(PersistentTimer timer)
    {
        GuestOrderDelivered(deliveringOrder.order);
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ROOMSERVICE_DELIVERED);
    }

    /// <summary>
    /// Clears every delivery field and re-enables the bellhop image and deliver button, returning
    /// the overlay to its idle state.
    /// </summary>
    private void BellhopAvailable(PersistentTimer timer)
    {
        deliveringOrder = null;
        deliveryTimer = null;
        bellhopReturnTimer = null;
        bellhop.enabled = true;
        deliverySign.gameObject.SetActive(false);
        deliverButton.enabled = true;
    }

    private void Update()
    {
        // The progress bar tracks the return trip and sits full when no delivery is running.
        if (bellhopReturnTimer != null)
        {
            deliveryProgress.fillAmount = bellhopReturnTimer.Progress;
        }
        else
        {
            deliveryProgress.fillAmount = 1F;
        }


        // While the shown order is recovering, the timer display and speed-up price are refreshed
        // every frame.
        if (selectedOrder != null && selectedOrder.deletionTimer.timeLeft != 0)
        {
            recoveryTimer.timer = selectedOrder.deletionTimer;
            speedupCost.text = selectedOrder.deletionTimer.SpeedupCost.ToString();
        }
    }

    public void RefreshOrder()
    {
        UberDebug.LogChannel("Orders", "Refreshing order");
        GameObject obj = PopUpController.Instance.ShowPopup(popup.gameObject);
        DeleteRefreshPopup script = obj.GetComponent<DeleteRefreshPopup>();
        script.ShowRefreshPrompt();

        // The handler reads selectedOrder when it fires, not when the popup opened.
        script.OnConfirm += () =>
            {
                OrderManagerModel.Instance.DeleteOrder(selectedOrder);
                // Recovery lasts the order refresh time of the player's current level.
                int recoveryTime = PlayerLevelStaticData.Get(ProgressionModel.Instance.currentLevel).orderRefreshTime;
                selectedOrder.deletionTimer.BeginCountdown(recoveryTime);
                roomServiceController.RefreshAllIndicators();
                onCloseButtonClicked();
            };
    }

    public void onRecoveryClicked()
    {
        // Paying the speed-up cost completes the deletion timer at once.
        if (Currency.Instance.CanAffordPremium(selectedOrder.deletionTimer.SpeedupCost))
        {
            Currency.Instance.DeductPremium(selectedOrder.deletionTimer.SpeedupCost, Currency.GemSpendType.OrderRecoverySpeedup);
            selectedOrder.deletionTimer.Complete();
        }
        else
        {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-not_enough_premiumCurrency"), new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), 100.0f, 2.0f);
        }
    }
}
