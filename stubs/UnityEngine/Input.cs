// Stand-in for UnityEngine.Input: the pointer position; there is no pointer, so it stays at the screen's origin.
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition { get; }
	}
}
