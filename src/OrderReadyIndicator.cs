using UnityEngine;

/// <summary>
/// Overwatch controller for orderlist's orderReadyIndicator
/// </summary>
public class OrderReadyIndicator : MonoBehaviour
{
    /// <summary>
    /// The renderer that displays the indicator sprite
    /// </summary>
    public SpriteRenderer orderReadyIndicator;

    /// <summary>
    /// The sprite rendered when no orders are ready
    /// </summary>
    public Sprite noOrdersReady;

    /// <summary>
    /// The sprite rendered when at least one order is ready to be filled
    /// </summary>
    public Sprite ordersAreReady;

    /// <summary>
    /// The sprite rendered when at least one guest has a reward available for pickup
    /// </summary>
    public Sprite rewardAvailable;

    /// <summary>
    /// Original scale of the order background plate
    /// </summary>
    private Vector3 originalScale;
    
    /// <summary>
    /// Enlarged scale of the order background plate
    /// </summary>
    private Vector3 enlargedScale;

    /// <summary>
    /// Current state of the tray
    /// </summary>
    private bool currentState = false;

    /// <summary>
    /// general initialization
    /// </summary>
    void Awake()
    {
        // setup up the update delegate
        OrderManagerModel.Instance.OnUpdate += this.RefreshIndicator;

        // The tray scale is captured once, here, so every later refresh toggles between the same
        // two fixed sizes.
        originalScale = transform.parent.localScale;
        // Ready or reward states enlarge the tray to 1.5 times; a parent scale of (2, 2, 1)
        // becomes (3, 3, 1.5).
        enlargedScale = originalScale * 1.5f;    
    }

    /// <summary>
    /// remove the update delegate
    /// </summary>
    void OnDestroy()
    {
        OrderManagerModel.Instance.OnUpdate -= this.RefreshIndicator;
    }

    public void RefreshIndicator()
    {
        bool hasOrdersReady = false;
        bool hasDelivered = false;

        var slots = OrderManagerModel.Instance.GetOrderSlots();

        // A delivered slot wins over everything else, so the loop stops at the first one; ready
        // orders alone never stop it.
        foreach (var slot in slots)
        {
            if (slot.isDelivered)
            {
                hasDelivered = true;
                break;
            }
            if ( slot.order.IsReadyToBeFilled(null) == true ) 
            {
                // An order whose deletion timer still runs is in recovery and does not count as
                // ready, even if the items are in stock.
                if(slot.deletionTimer.timeLeft == 0)
                {
                    hasOrdersReady = true;
                }
            }
        }

        if(hasDelivered)
        {
            orderReadyIndicator.sprite = rewardAvailable;
            this.transform.parent.localScale = enlargedScale;
        }
        else if (hasOrdersReady) 
        {
            orderReadyIndicator.sprite = ordersAreReady;
            this.transform.parent.localScale = enlargedScale;
        }
        else if(orderReadyIndicator != null)
        {
            orderReadyIndicator.sprite = noOrdersReady;
            this.transform.parent.localScale = originalScale;
        }

        return;
    }

}
