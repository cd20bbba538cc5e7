// Stand-in for UnityEngine.TextAsset: the contents of a file under Resources/ (see Resources.cs).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public byte[] bytes => m_Bytes;

		public string text => Encoding.UTF8.GetString(m_Bytes);
	}
}
