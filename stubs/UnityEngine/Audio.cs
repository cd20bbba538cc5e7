// Stand-in for UnityEngine.AudioSource and AudioListener: no sound; state only.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
	}

	public sealed class AudioListener : Behaviour
	{
		/// <summary>The global volume (0..1).</summary>
		public static float volume { get; set; } = 1f;
	}
}
