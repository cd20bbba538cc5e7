/*
 * Adds dragging to any tooltip trigger by passing the pointer position to its tooltip when one is
 * assigned and drag is on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableTooltipTrigger : TooltipTrigger, IDragHandler 
{
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (this.productInfoPopupManager && this.drag) this.productInfoPopupManager.OnDrag(eventData.position);
    }
}
