// Stand-in for UnityEngine.UI.Dropdown (Unity 5.5): keeps the selected index; no option list.
namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		private int m_Value;

		public int value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}
}
