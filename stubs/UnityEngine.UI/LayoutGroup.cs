// Stand-in for UnityEngine.UI.LayoutGroup and GridLayoutGroup (Unity 5.5); referenced as types only,
// no layout is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}
}
