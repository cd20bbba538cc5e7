// Stand-in for TMPro.TMP_InputField (TextMesh Pro): keeps the text; the host types by setting text.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
