// Stand-in for UnityEngine.SceneManagement.SceneManager. There are no scene files: the host registers, under each
// scene's name, code that builds the scene's objects (SceneManager.Register, stand-in only). Loads and unloads are
// queued and done at the start of the next frame. While a scene builds, new objects belong to it and their
// Awake/OnEnable wait until it is built; then sceneLoaded is raised. A Single load first destroys the objects of
// every loaded scene (not those given to DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal sealed class SceneInfo
		{
			public int Handle;
			public string Name;
			public bool Loaded;
		}

		sealed class Request
		{
			public bool Load;
			public string Name;
			public LoadSceneMode Mode;
			public AsyncOperation Operation;
		}

		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly Dictionary<int, SceneInfo> s_Infos = new Dictionary<int, SceneInfo>();
		static readonly List<SceneInfo> s_Loaded = new List<SceneInfo>();
		static readonly List<Request> s_Queue = new List<Request>();
		static int s_NextHandle = 1;
		static int s_Active;
		static int s_Building;
		static int s_DontDestroy;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>Stand-in only: the code that builds the scene of that name (replaces an earlier one).</summary>
		public static void Register(string name, Action builder)
		{
			s_Builders[name] = builder;
		}

		public static Scene GetActiveScene() => new Scene(s_Active);

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneInfo info in s_Loaded)
			{
				if (info.Name == name)
					return new Scene(info.Handle);
			}
			return default(Scene);
		}

		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!s_Builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return Enqueue(true, sceneName, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (GetSceneByName(sceneName).m_Handle == 0)
			{
				Debug.LogError("Scene to unload is invalid: '" + sceneName + "' is not loaded.");
				return null;
			}
			return Enqueue(false, sceneName, LoadSceneMode.Additive);
		}

		static AsyncOperation Enqueue(bool load, string name, LoadSceneMode mode)
		{
			var request = new Request { Load = load, Name = name, Mode = mode, Operation = new AsyncOperation() };
			s_Queue.Add(request);
			return request.Operation;
		}

		// --- for the engine stand-in ---

		internal static SceneInfo Info(int handle) => s_Infos.TryGetValue(handle, out SceneInfo info) ? info : null;

		internal static int DontDestroyScene
		{
			get
			{
				if (s_DontDestroy == 0)
					s_DontDestroy = NewScene("DontDestroyOnLoad").Handle;
				return s_DontDestroy;
			}
		}

		/// <summary>The scene being built, else the active one (an unnamed scene is made if none is loaded).</summary>
		internal static int SceneForNewObject()
		{
			if (s_Building != 0)
				return s_Building;
			if (s_Active == 0)
			{
				SceneInfo info = NewScene("");
				s_Loaded.Add(info);
				s_Active = info.Handle;
			}
			return s_Active;
		}

		static SceneInfo NewScene(string name)
		{
			var info = new SceneInfo { Handle = s_NextHandle++, Name = name, Loaded = true };
			s_Infos[info.Handle] = info;
			return info;
		}

		internal static void ProcessQueue()
		{
			Request[] batch = s_Queue.ToArray();
			s_Queue.Clear();
			foreach (Request r in batch)
			{
				if (r.Load)
					Load(r.Name, r.Mode);
				else
				{
					foreach (SceneInfo info in s_Loaded.ToArray())
					{
						if (info.Name == r.Name)
						{
							Unload(info);
							break;
						}
					}
				}
				r.Operation.m_Done = true;
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneInfo loaded in s_Loaded.ToArray())
					Unload(loaded);
			}
			SceneInfo info = NewScene(name);
			info.Loaded = false;
			s_Loaded.Add(info);
			if (mode == LoadSceneMode.Single || s_Active == 0)
				s_Active = info.Handle;
			Engine.Suspend();
			s_Building = info.Handle;
			try
			{
				s_Builders[name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_Building = 0;
				info.Loaded = true;
				Engine.EndSuspend();
			}
			if (sceneLoaded == null)
				return;
			foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
			{
				try
				{
					handler(new Scene(info.Handle), mode);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		static void Unload(SceneInfo info)
		{
			foreach (GameObject go in Engine.s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.m_Parent == null && go.m_Scene == info.Handle)
					Engine.Teardown(go);
			}
			info.Loaded = false;
			s_Loaded.Remove(info);
			if (s_Active == info.Handle)
				s_Active = s_Loaded.Count > 0 ? s_Loaded[0].Handle : 0;
		}

		internal static void Reset()
		{
			sceneLoaded = null;
			s_Infos.Clear();
			s_Loaded.Clear();
			s_Queue.Clear();
			s_Active = 0;
			s_Building = 0;
			s_DontDestroy = 0;
		}
	}
}
