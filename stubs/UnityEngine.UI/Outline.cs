// Stand-in for UnityEngine.UI.Outline (Unity 5.5; a Shadow mesh effect there): the effect colour is
// kept; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Outline : UIBehaviour
	{
		private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		public Color effectColor
		{
			get { return m_EffectColor; }
			set { m_EffectColor = value; }
		}
	}
}
