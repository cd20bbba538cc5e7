// Stand-in for TMPro.TMP_Text (TextMesh Pro): keeps text, visible-character count and rich-text flag;
// nothing is rendered. Abstract in the plugin (TextMeshProUGUI is the concrete one, never named by the
// game); concrete here so a plain view can add one.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		private string m_text = string.Empty;
		private bool m_isRichText = true;
		private int m_maxVisibleCharacters = 99999;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		public bool richText
		{
			get { return m_isRichText; }
			set { m_isRichText = value; }
		}

		public int maxVisibleCharacters
		{
			get { return m_maxVisibleCharacters; }
			set { m_maxVisibleCharacters = value; }
		}
	}
}
