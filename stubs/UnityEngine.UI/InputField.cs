// Stand-in for UnityEngine.UI.InputField (Unity 5.5): keeps the text; the host types by setting text.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
