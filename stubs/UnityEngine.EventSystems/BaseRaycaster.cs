// Stand-in for UnityEngine.EventSystems.BaseRaycaster (Unity 5.5).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		// Higher values are checked first when results of several raycasters are sorted.
		public virtual int sortOrderPriority
		{
			get { return int.MinValue; }
		}
	}
}
