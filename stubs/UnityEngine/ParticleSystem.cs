// Stand-in for UnityEngine.ParticleSystem: no particles; Play/Stop keep the playing state.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
