// Stand-in for UnityEngine.UI.Text (Unity 5.5): keeps its text; nothing is rendered.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		private string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
