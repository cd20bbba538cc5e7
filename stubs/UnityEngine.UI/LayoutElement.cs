// Stand-in for UnityEngine.UI.LayoutElement (Unity 5.5): keeps its preferred size; no layout is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		private float m_PreferredHeight = -1f;

		public virtual float preferredHeight
		{
			get { return m_PreferredHeight; }
			set { m_PreferredHeight = value; }
		}
	}
}
