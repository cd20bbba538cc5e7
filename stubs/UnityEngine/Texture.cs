// Stand-in for UnityEngine.Texture and Texture2D: named placeholders, no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public sealed class Texture2D : Texture
	{
	}
}
