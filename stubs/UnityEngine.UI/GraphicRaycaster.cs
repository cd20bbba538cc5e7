// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity 5.5). Nothing is laid out, so hit-testing takes
// the object the host named under the pointer (eventData.pointerCurrentRaycast.gameObject): if it is
// active and below this raycaster's object, the hits are that object and then each ancestor up to
// this raycaster's object that holds an enabled raycast-target Graphic, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			if (!IsActive())
				return;

			GameObject hit = eventData.pointerCurrentRaycast.gameObject;
			if (hit == null || !hit.activeInHierarchy || !hit.transform.IsChildOf(transform))
				return;

			resultAppendList.Add(new RaycastResult { gameObject = hit });
			if (hit.transform == transform)
				return;
			for (Transform t = hit.transform.parent; t != null; t = t.parent)
			{
				Graphic graphic = t.GetComponent<Graphic>();
				if (graphic != null && graphic.raycastTarget && graphic.IsActive())
					resultAppendList.Add(new RaycastResult { gameObject = t.gameObject });
				if (t == transform)
					break;
			}
		}
	}
}
