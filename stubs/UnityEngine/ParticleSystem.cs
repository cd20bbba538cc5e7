// Stand-in for UnityEngine.ParticleSystem: no particles; Play and Stop do nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
	}
}
