// Stand-in for UnityEngine.SceneManagement.Scene and LoadSceneMode: a handle on a scene the host registered.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public string name => SceneManager.Info(m_Handle)?.Name;
		public bool isLoaded => SceneManager.Info(m_Handle)?.Loaded ?? false;
		public int buildIndex => SceneManager.Info(m_Handle)?.BuildIndex ?? -1;

		public GameObject[] GetRootGameObjects()
		{
			var roots = new List<GameObject>();
			foreach (GameObject go in Engine.s_Objects)
			{
				if (!go.m_Destroyed && go.transform.m_Parent == null && go.m_Scene == m_Handle)
					roots.Add(go);
			}
			return roots.ToArray();
		}
	}
}
