// Stand-in for UnityEngine.Input: the pointer position. The stand-in lets the host set it (the real one is read-only).
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
	}
}
