/*
 * Drives the confirm and cancel panel used while painting a room's wallpaper. Show records the
 * chosen wallpaper type, loads its icon and picks the purchase or confirm button. It enables those
 * buttons only when the choice differs from the wallpaper the room had before painting. Clicks
 * report a Result with the wallpaper type id through OnCompleted, once per subscription, and Hide
 * drops any pending listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class DecoWallpaperPlacementWidget : MonoBehaviour
{
    public enum Result
    {
        Purchase,
        CancelPurchase,
        ConfirmPaint,
        CancelPaint,

        Max
    }

    [SerializeField] private ButtonWidget m_ConfirmButton;
    [SerializeField] private ButtonWidget m_PurchaseButton;
    [SerializeField] private ButtonWidget m_CancelButton;
    [SerializeField] private TMP_Text m_PurchaseCostText;
    [SerializeField] private Image m_WallpaperIconImage;

    // progress handler
    public event Action<Result, int> OnCompleted;

    public bool isPurchasing { get; private set; }
    public int wallpaperTypeId { get; private set; }

    public void Show(DecoStaticData decoStaticData, IRoomController roomController, bool purchase)
    {
        wallpaperTypeId = decoStaticData.typeId;
        isPurchasing = purchase;
        // The icon sprite is loaded from Resources by the static data's icon name.
        m_WallpaperIconImage.sprite = Resources.Load<Sprite>(decoStaticData.iconName);

        if(isPurchasing)
        {
            m_ConfirmButton.gameObject.SetActive( false );
            m_PurchaseButton.gameObject.SetActive( true );

            m_PurchaseCostText.text = decoStaticData.softCost.ToString();
        }
        else
        {
            m_ConfirmButton.gameObject.SetActive( true );
            m_PurchaseButton.gameObject.SetActive( false );
        }

        // If the room has no PaintingManager, the method returns here, so the button states and
        // the widget's visibility are left as they were.
        var paintingMgr = roomController.roomTransform.GetComponent<PaintingManager>();
        if(null == paintingMgr)
        {
            return;
        }

        var prevTypeId  = paintingMgr.GetWallpaperTypeIdBeforePainting();
        // Choosing the wallpaper that is already on the wall leaves confirm and purchase disabled,
        // so only cancel can close the panel.
        var isChanged   = ( prevTypeId != wallpaperTypeId );

        m_ConfirmButton.interactable = isChanged;
        m_PurchaseButton.interactable = isChanged;

        gameObject.SetActive( true );
    }

    public void Hide()
    {
        // Clears the listener so a result cannot be reported after the panel is hidden.
        OnCompleted = null;
        gameObject.SetActive( false );
    }
    
    private void DoOneShotCallback(Result result, int wallpaperTypeId)
    {
        if(null == OnCompleted)
        {
            return;
        }

        // Cleared before invoking, so repeated clicks report nothing until a listener subscribes
        // again.
        var callback = this.OnCompleted;
        this.OnCompleted = null;   // clear out so this is only called once

        callback( result, wallpaperTypeId );
    }

    public void ClickConfirm()
    {
        var result = isPurchasing ? Result.Purchase : Result.ConfirmPaint;
        DoOneShotCallback( result, wallpaperTypeId );
    }

    public void ClickCancel()
    {
        var result = isPurchasing ? Result.CancelPurchase : Result.CancelPaint;
        DoOneShotCallback( result, wallpaperTypeId );
    }
}
