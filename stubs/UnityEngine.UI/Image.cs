// Stand-in for UnityEngine.UI.Image (Unity 5.5): keeps its sprite and fill amount.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		private Sprite m_Sprite;
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Clamped to 0..1 as the engine does.
		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = System.Math.Clamp(value, 0f, 1f); }
		}
	}
}
