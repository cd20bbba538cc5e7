/*
 * Adds dragging to a product tooltip trigger by passing the pointer position to the tooltip while
 * drag is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableProductTooltipTrigger : ProductTooltipTrigger, IDragHandler
{
	public void OnDrag(PointerEventData eventData)
	{
		if(null == this.productInfoPopupManager) return;
		if(this.drag) this.productInfoPopupManager.OnDrag(eventData.position);
	}
}
