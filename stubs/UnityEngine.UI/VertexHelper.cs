// Stand-in for UnityEngine.UI.VertexHelper (Unity 5.5): the mesh a Graphic fills. Nothing is drawn,
// so it only counts what it holds.
namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public int currentVertCount { get; private set; }

		public void Clear()
		{
			currentVertCount = 0;
		}
	}
}
