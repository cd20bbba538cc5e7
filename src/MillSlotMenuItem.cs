/*
 * Lets a product menu item be dragged onto slot drag targets, which receive Drag, Exit and Drop
 * hits. While dragging, it moves the drag visual, raycasts for a target and sends Exit to the
 * previously hit object once that object changes. DragOverDrop targets receive Drop as soon as the
 * item hovers over them; other targets get Drag while hovered and Drop on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MillSlotMenuItem : SlotMenuItem
{
	public override void OnBeginDrag(PointerEventData evt)
	{
		base.OnBeginDrag(evt);
	}
	
	void HandleExitTarget(SlotDragTarget target)
	{
		if(null == target) {
			return;
		}
		
		target.Hit(productTypeId, SlotDragTarget.State.Exit);
	}
	
	public override void OnDrag(PointerEventData evt)
	{
		if(!dragTransform.gameObject.activeSelf) {
			return;
		}
		
		dragTransform.localPosition = ScreenToCanvasPoint(evt.position);

		// Saved before the raycast so that a change of hovered object can be detected and the old
		// target given an Exit hit.
		var previouslyHitObject = m_CurrentHitObject;
		var target = RaycastSlot(evt);
		if(null != previouslyHitObject && previouslyHitObject != m_CurrentHitObject) {
			var previousTarget = previouslyHitObject.GetComponent<SlotDragTarget>();
			HandleExitTarget(previousTarget);
		}
		
		if(null == target) {
			return;
		}

		if (target.dropType == SlotDragTarget.DropType.DragOverDrop)
		{
			target.Reset();
			target.Hit(productTypeId, SlotDragTarget.State.Drop);
			
			switch(target.errorStatus) {
			case SlotDragTarget.ErrorStatus.NotEnoughResources:
				// setting this to null will ensure the event system sends another OnPointerEnter event to the slot to refresh
				m_CurrentHitObject = null;
				
				var tooltipTrigger = GetComponent<DraggableProductTooltipTrigger>();
				
				if (tooltipTrigger)
					tooltipTrigger.OnPointerUp(evt);
				
				// Ends the drag at once; with m_CurrentHitObject cleared, OnEndDrag finds no
				// target and sends no second Drop.
				OnEndDrag(evt);
				break;
			}

			return;
		}

		target.Hit(productTypeId, SlotDragTarget.State.Drag);
	}
	
	public override void OnEndDrag(PointerEventData evt)
	{
		base.OnEndDrag(evt);
		
		var target = (null == m_CurrentHitObject ? null : m_CurrentHitObject.GetComponent<SlotDragTarget>());
		if(null == target) {
			return;
		}

		// These targets already received Drop during OnDrag, so a second Drop here is skipped.
		if (target.dropType == SlotDragTarget.DropType.DragOverDrop)
		{
			return;
		}

		target.Hit(productTypeId, SlotDragTarget.State.Drop);
	}
}
