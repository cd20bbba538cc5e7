// Stand-in for UnityEngine.SceneManagement.Scene and LoadSceneMode: a handle on a scene the host registered.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public string name => SceneManager.Info(m_Handle)?.Name;
		public bool isLoaded => SceneManager.Info(m_Handle)?.Loaded ?? false;
	}
}
