// Stand-in for UnityEngine.UI.VertexHelper (Unity 5.5): the mesh a Graphic fills. Nothing is drawn,
// so it holds nothing.
namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public void Clear()
		{
		}
	}
}
