// Stand-in for UnityEngine.TextAsset: the contents of a file under Resources/ (see Resources.cs).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text => Encoding.UTF8.GetString(m_Bytes);
	}
}
