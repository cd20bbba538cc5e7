/*
 * Opens a product tooltip for a fixed product id on press and stops it on release. While the
 * tooltip is held it is moved under the given canvas. On release it goes back to its original
 * parent and scale. Initialize has to run first, because it assigns the tooltip and records that
 * original parent and scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ProductTooltipTrigger : TooltipTrigger 
{
    public int id;

    public Canvas canvas;

    /// <summary>
    /// These are captured in Initialize from the tooltip's parent and scale at that moment. They
    /// stay unset if no tooltip is passed.
    /// </summary>
    private Transform defaultParent;
    private Vector3 defaultLocalScale;

    public void Initialize(ProductTooltip tooltip, int productTypeId, bool drag, Canvas canvas) 
    {
        this.productInfoPopupManager = tooltip;
        this.id = productTypeId;
        this.drag = drag;
        this.canvas = canvas;

        if(this.productInfoPopupManager) {
            this.defaultParent = this.productInfoPopupManager.transform.parent;
            this.defaultLocalScale = this.productInfoPopupManager.transform.localScale;
        }
    }

    /// <summary>
    /// Disabling the trigger counts as a pointer release, so a held tooltip is not left open.
    /// OnPointerUp never reads the null event data it is given.
    /// </summary>
    private void OnDisable() {
        this.OnPointerUp(null);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (this.productInfoPopupManager == null) return;
        
        // SetParent keeps the world transform, which changes the local scale, so the recorded
        // scale is reapplied.
        if(this.canvas) {
            this.productInfoPopupManager.transform.SetParent(this.canvas.transform);
            this.productInfoPopupManager.transform.localScale = this.defaultLocalScale;
        }

        // A ProductTooltip is given this trigger's product id. Any other tooltip type gets the
        // base text or target behavior.
        var myTooltip = this.productInfoPopupManager as ProductTooltip;
        if (myTooltip)
        {
            myTooltip.StartHold(this.id);
        }
        else
        {
            base.OnPointerDown(eventData);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (null == this.productInfoPopupManager) return;
        this.productInfoPopupManager.StopHold();

        if (null == this.defaultParent) return;
        // The tooltip is returned only if it moved and the original parent is active in the
        // hierarchy. Otherwise it stays under the canvas.
        if(this.defaultParent != this.productInfoPopupManager.transform.parent && this.defaultParent.gameObject.activeInHierarchy) {
            this.productInfoPopupManager.transform.SetParent(this.defaultParent);
            this.productInfoPopupManager.transform.localScale = this.defaultLocalScale;
        }
	}
}
