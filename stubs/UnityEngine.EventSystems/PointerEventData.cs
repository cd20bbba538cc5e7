// Stand-in for UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity 5.5).
// There is no EventSystem here: the host makes the event data itself (parameterless constructors,
// stand-in only), sets the screen position and names the object under the pointer in
// pointerCurrentRaycast, then sends it through ExecuteEvents.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }

		public RaycastResult pointerCurrentRaycast { get; set; }
	}
}
