// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity 5.5): one object hit under the pointer.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}
}
