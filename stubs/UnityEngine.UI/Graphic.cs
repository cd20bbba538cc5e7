// Stand-in for UnityEngine.UI.Graphic (Unity 5.5): the drawable UI base. Nothing is
// drawn; color, material and raycastTarget are kept for the game to read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private Material m_Material;
		private Color m_Color = Color.white;
		private bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// Fills the mesh the graphic would draw; nothing is drawn here, so it is never called.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
		}
	}
}
