// Stand-in for UnityEngine.Sprite: a named placeholder image with bounds (one unit square around its pivot).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public Bounds bounds { get; } = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
	}
}
