/*
 * Controls a room's status badge, switching among the order-progress, recovery-countdown,
 * delivery, reward and checkout icons and forwarding clicks to listeners through events. The
 * static currentSelected marks the one badge whose order status was last clicked, so selecting
 * another badge turns the previous highlight off. The checkout icon is hidden by scaling it to
 * zero rather than deactivating it, which leaves its active flag, set by ShowCheckoutStatus,
 * untouched. OverlayActivated and OverlayDeactivated use scale in the same way to hide and restore
 * badges while the order overlay is open.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using TMPro;
using Random = UnityEngine.Random;

public class RoomServiceStatusIndicator : MonoBehaviour
{
    #region EVENTS
    /// <summary>
    /// Each event starts with an empty handler, so the click methods invoke them without null
    /// checks.
    /// </summary>
    public event Action<RoomServiceStatusIndicator> OrderStatusClicked = a => { };
    public event Action<RoomServiceStatusIndicator> RewardStatusClicked = a => { };
    public event Action<RoomServiceStatusIndicator> CheckOutStatusClicked = a => { };
    #endregion

    [SerializeField] private Image orderStatus;
    [SerializeField] private Image recoveryStatus;
    [SerializeField] private Image rewardStatus;
    [SerializeField] private Image checkoutStatus;
    [SerializeField] private Image deliveryStatus;
    [SerializeField] private Image progressGauge;
    [SerializeField] private Image completionBG;
    [SerializeField] private GameObject mask;
    [SerializeField] private GameObject highlight;
    [SerializeField] private GameObject timerHand;
    private OrderSlot recoveringOrder;

    [SerializeField] private Color InProgress;
    [SerializeField] private Color Ready;

    public static RoomServiceStatusIndicator currentSelected = null;

    public void ShowOrderStatus(float progress)
    {
        rewardStatus.gameObject.SetActive(false);
        recoveryStatus.gameObject.SetActive(false);
        orderStatus.gameObject.SetActive(true);
        mask.SetActive(true);
        progressGauge.fillAmount = progress;
        // The ready colour appears only at exactly 1. Any lower progress, such as 0.99, shows the
        // in-progress colour.
        completionBG.color = (progress == 1F) ? Ready : InProgress;
    }
    
    public void ShowDeliveryStatus()
    {
        checkoutStatus.gameObject.transform.localScale = Vector3.zero;
        orderStatus.gameObject.SetActive(false);
        deliveryStatus.gameObject.SetActive(true);
        mask.SetActive(false);
    }

    public void ShowRecoveryStatus(OrderSlot order)
    {
        orderStatus.gameObject.SetActive(false);
        recoveryStatus.gameObject.SetActive(true);
        // Update turns the timer hand for this order until its deletion timer runs out.
        recoveringOrder = order;
        mask.SetActive(true);
    }
    
    public void ShowRewardStatus()
    {
        deliveryStatus.gameObject.SetActive(false);
        rewardStatus.gameObject.SetActive(true);
        checkoutStatus.gameObject.transform.localScale = Vector3.zero;
    }

    public void ShowCheckoutStatus(bool show)
    {
        checkoutStatus.gameObject.SetActive(show);
    }
    
    public void ShowRewardCollection(int sc, int xp)
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(rewardStatus.transform.position);
        RewardCollectionEffect.Instance.AnimateCollectingResources(sc, xp, screenPos);
    }

    public void OverlayActivated()
    {
        // A badge showing neither an order nor a recovery shrinks to nothing while the overlay is
        // open.
        if (!orderStatus.gameObject.activeSelf &&
            !recoveryStatus.gameObject.activeSelf)
        {
            transform.localScale = Vector3.zero;

        }
        checkoutStatus.gameObject.transform.localScale = Vector3.zero;
    }

    public void OverlayDeactivated()
    {
        transform.localScale = Vector3.one;
        // The checkout icon stays hidden while a delivery or reward is still pending.
        if (!deliveryStatus.gameObject.activeSelf && 
            !rewardStatus.gameObject.activeSelf)
        {
            checkoutStatus.gameObject.transform.localScale = Vector3.one;
        }
    }

    public void HideOrderStatus()
    {
        rewardStatus.gameObject.SetActive(false);
        orderStatus.gameObject.SetActive(false);
        deliveryStatus.gameObject.SetActive(false);
        mask.SetActive(false);
    }

    public void onOrderStatusClicked()
    {
        // Clicks are refused during any screen transition other than the front desk, and they are
        // ignored while this room's delivery is underway.
        if (!string.IsNullOrEmpty(HotelTouchManager.Instance.TransitionKey) && HotelTouchManager.Instance.TransitionKey != "frontdesk")
        {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED);
            return;
        }

        if (deliveryStatus.IsActive())
        {
            return;
        }

        // Listeners are told before the highlight moves to this badge.
        OrderStatusClicked(this);

        if (currentSelected != null)
        {
            currentSelected.ShowHighlight(false);
        }

        ShowHighlight(true);
        currentSelected = this;
    }

    public void ShowHighlight(bool show)
    {
        highlight.SetActive(show);
    }

    public void onCheckoutStatusClicked()
    {
        CheckOutStatusClicked(this);
    }

    public void onRewardStatusClicked()
    {
        checkoutStatus.gameObject.transform.localScale = Vector3.one;
        RewardStatusClicked(this);
    }
    private void Update()
    {
        if(recoveringOrder != null){
            if(recoveringOrder.deletionTimer.timeLeft > 0){
                // A progress of 0.25 turns the hand to 270 degrees about z. Once no time is left,
                // the hand resets and the order is no longer tracked.
                timerHand.transform.localRotation = Quaternion.AngleAxis((1F - recoveringOrder.deletionTimer.Progress) * 360.0F, Vector3.forward);
            }else{
                timerHand.transform.localRotation = Quaternion.identity;
                recoveringOrder = null;
            }
        }
    }
}
