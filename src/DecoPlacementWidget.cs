/*
 * Drives the on-screen panel shown while a decoration is being bought or repositioned. Initialize
 * places the panel over the decoration's pivot and chooses which buttons show and respond. The
 * button handlers turn each click into a Result, picked by whether the panel is in purchase mode,
 * and report it through OnCompleted. That report fires once per subscription, so a listener has to
 * subscribe again before it can get another result. Rotate clicks go to OnClickRotate instead and
 * can repeat.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class DecoPlacementWidget : MonoBehaviour
{
    public enum Result
    {
        Purchase,
        CancelPurchase,
        ConfirmPosition,
        CancelPosition,
        ReturnInventory,

        Max
    }

    [SerializeField] private RectTransform m_AnchorTransform;
    [SerializeField] private ButtonWidget m_ConfirmButton;
    [SerializeField] private ButtonWidget m_PurchaseButton;
    [SerializeField] private ButtonWidget m_InventoryButton;
    [SerializeField] private Button m_CancelButton;
    [SerializeField] private TMP_Text m_PurchaseCostText;
    [SerializeField] private Image m_RotateIcon;

    // progress handler
    public event Action<IDecoController, Result> OnCompleted;
    /// <summary>
    /// Starts as an empty delegate so ClickRotate can invoke it without a null check;
    /// ClearAllCallbacks restores the same empty delegate.
    /// </summary>
    public event Action<IDecoController> OnClickRotate = delegate { };

    public IDecoController decoController { get { return m_DecoController; } }
    /// <summary>
    /// Set by Initialize and read by ClickConfirm and ClickCancel to choose between the purchase
    /// results and the placement results.
    /// </summary>
    public bool isPurchasing { get; private set; }

    private IDecoController m_DecoController;

    #region MonoBehaviour Functions

    #endregion

    #region Public methods



    public void Initialize(IDecoController decoController, IRoomController roomController, bool purchase, bool canPlace, bool fromInventory)
    {
        m_DecoController = decoController;
        isPurchasing = purchase;

        // Projects the decoration's world pivot through the room camera into screen space, so the
        // button group sits over the object as it is seen.
        var pos = roomController.roomCamera.WorldToScreenPoint(m_DecoController.GetPivotWorldPosition());
        m_AnchorTransform.position = pos;

        if (isPurchasing)
        {
            m_ConfirmButton.gameObject.SetActive(false);
            m_PurchaseButton.gameObject.SetActive(true);
            m_InventoryButton.gameObject.SetActive(false);

            m_PurchaseCostText.text = decoController.staticData.softCost.ToString();
        }
        else
        {
            m_ConfirmButton.gameObject.SetActive(true);
            m_PurchaseButton.gameObject.SetActive(false);

            // The inventory button's interactable state is only changed when the room has a
            // RoomTouchManager; without one, it keeps its previous state.
            var roomTouchMgr = roomController.roomTransform.GetComponent<RoomTouchManager>();
            if (roomTouchMgr)
            {
                m_InventoryButton.interactable = roomTouchMgr.enableDragIntoInventory;
            }

            // A decoration that was just taken out of the inventory gets no button to send it
            // back.
            m_InventoryButton.gameObject.SetActive(!fromInventory);
        }

        // Both buttons are gated even though only one is visible, so a blocked spot disables
        // whichever one is showing.
        m_ConfirmButton.interactable = canPlace;
        m_PurchaseButton.interactable = canPlace;

        // Only floor-category decorations show the rotate hint; every other category hides it.
        switch((DecoStaticData.PlaceCategory)decoController.staticData.placeCategoryId)
        {
            case DecoStaticData.PlaceCategory.Floor:
                m_RotateIcon.gameObject.SetActive(true);
                break;
            default:
                m_RotateIcon.gameObject.SetActive(false);
                break;
        }
    }

    private void DoOneShotCallback(Result result)
    {
        if(null == OnCompleted)
        {
            return;
        }

        // The handler is copied and the event cleared before the call. Later clicks then do
        // nothing, and a listener that subscribes again from inside the callback is kept.
        var callback = this.OnCompleted;
        this.OnCompleted = null;   // clear out so this is only called once

        callback( this.m_DecoController, result );
    }

    public void ClickInventory()
    {
        DoOneShotCallback( Result.ReturnInventory );
    }

    public void ClickConfirm()
    {
        var result = isPurchasing ? Result.Purchase : Result.ConfirmPosition;
        DoOneShotCallback( result );
    }

    public void ClickCancel()
    {
        var result = isPurchasing ? Result.CancelPurchase : Result.CancelPosition;
        DoOneShotCallback( result );
    }

    public void ClickRotate()
    {
        // Rotation is ignored until Initialize has set a decoration.
        if(null == m_DecoController)
        {
            return;
        }

        this.OnClickRotate( m_DecoController );
    }

    public void ClearAllCallbacks()
    {
        this.OnCompleted = null;
        // Resets to an empty delegate rather than null, because ClickRotate invokes the event
        // without checking.
        this.OnClickRotate = delegate { };
    }
    #endregion

    #region Private functions (callback)

    #endregion
}
