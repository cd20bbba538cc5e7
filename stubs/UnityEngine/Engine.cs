// Stand-in only (no Unity counterpart): the frame driver that plays the engine's part for the host and the tests.
// A frame: clock +1/60 s; WaitForFixedUpdate resumes; queued scene loads/unloads; Start for new behaviours;
// Update; Invoke calls and coroutines (null, WaitForSeconds, nested, AsyncOperation); FrameUpdate (tween and touch
// stand-ins hook here); LateUpdate; then the objects given to Destroy are destroyed.
// An exception thrown by game code is logged as Debug.LogException does and the frame goes on.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;

		/// <summary>Raised once a frame, after every Update and the coroutines, before LateUpdate.</summary>
		public static event Action FrameUpdate;

		/// <summary>True once Quit (or Application.Quit) has run; Step then does nothing until Reset.</summary>
		public static bool HasQuit { get; private set; }

		internal enum Phase { Fixed, Coroutine }

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<GameObject> s_PendingActivation = new List<GameObject>();
		static int s_Suspend;

		// --- the host's controls ---

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames && !HasQuit; i++)
				RunFrame();
		}

		/// <summary>Runs as many frames as the simulated seconds take at 60 frames a second.</summary>
		public static void Advance(float seconds) => Step((int)Math.Ceiling(seconds / FrameTime - 0.001));

		/// <summary>OnApplicationPause(paused) to every behaviour of the live, active objects.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.gameObject.IsRunning)
					Send(mb, "OnApplicationPause", paused);
			}
		}

		/// <summary>OnApplicationQuit to every behaviour, then every object is destroyed (OnDisable, OnDestroy).</summary>
		public static void Quit()
		{
			if (HasQuit)
				return;
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.gameObject.IsRunning)
					Send(mb, "OnApplicationQuit");
			}
			DestroyAll();
			HasQuit = true;
		}

		/// <summary>Destroys every object and scene and clears the stand-ins' state (clock, PlayerPrefs cache, loaded
		/// resources, scene and log subscribers). FrameUpdate subscribers and registered scene builders are kept.</summary>
		public static void Reset()
		{
			Application.Reset();
			SceneManager.Reset();
			s_Suspend = 0;
			s_PendingActivation.Clear();
			DestroyAll();
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_PendingDestroy.Clear();
			Scheduler.Clear();
			Time.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			HasQuit = false;
		}

		/// <summary>A plain view (see Resources.cs): a live object named <paramref name="name"/> with a component of
		/// the type, its null serialized references filled with fresh child objects. Returns the component.</summary>
		public static Component PlainView(Type componentType, string name) => Resources.CreateView(componentType, name, false);

		/// <summary>Fills the null serialized references of a component with fresh child objects, as a plain view.</summary>
		public static void FillPlainView(Component component) => Resources.FillView(component);

		// --- the frame ---

		static void RunFrame()
		{
			Time.BeginFrame();
			Scheduler.Resume(Phase.Fixed);
			SceneManager.ProcessQueue();
			RunStarts();

			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_EnableCalled && mb.m_Started && !mb.m_Destroyed)
					Send(mb, "Update");
			}

			Scheduler.RunInvokes();
			Scheduler.Resume(Phase.Coroutine);
			if (FrameUpdate != null)
			{
				foreach (Action a in FrameUpdate.GetInvocationList())
					Guard(a);
			}

			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_EnableCalled && mb.m_Started && !mb.m_Destroyed)
					Send(mb, "LateUpdate");
			}
			// The immediate-mode GUI pass (OnGUI), once a frame; the GUI stand-in draws nothing.
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_EnableCalled && mb.m_Started && !mb.m_Destroyed)
					Send(mb, "OnGUI");
			}

			ProcessDestroys();
			s_Objects.RemoveAll(go => go.m_Destroyed);
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			Scheduler.Compact();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !mb.m_EnableCalled || mb.m_Destroyed)
						continue;
					any = true;
					mb.m_Started = true;
					if (Send(mb, "Start") is System.Collections.IEnumerator routine)
						mb.StartCoroutine(routine);
				}
				if (!any)
					return;
			}
		}

		static void ProcessDestroys()
		{
			while (s_PendingDestroy.Count > 0)
			{
				Object[] batch = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in batch)
					Teardown(o);
			}
		}

		static void DestroyAll()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.m_Parent == null)
					Teardown(go);
			}
		}

		// --- lifecycle ---

		/// <summary>Awake/OnEnable for the object's behaviours and its active children, once each; held back while
		/// a scene builds or a copy is being made.</summary>
		internal static void Activate(GameObject go)
		{
			if (s_Suspend > 0)
			{
				s_PendingActivation.Add(go);
				return;
			}
			if (!go.IsRunning)
				return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed)
				{
					if (!mb.m_Awoken)
					{
						mb.m_Awoken = true;
						Send(mb, "Awake");
					}
					if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.IsRunning)
					{
						mb.m_EnableCalled = true;
						Send(mb, "OnEnable");
					}
				}
				if (!go.IsRunning)
					return;
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
					Activate(child.m_GameObject);
			}
		}

		/// <summary>OnDisable for the object's enabled behaviours and its children; their coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					Scheduler.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
					Deactivate(child.m_GameObject);
			}
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_EnableCalled)
				return;
			mb.m_EnableCalled = false;
			Send(mb, "OnDisable");
		}

		internal static void Suspend() => s_Suspend++;

		internal static void EndSuspend()
		{
			if (--s_Suspend > 0)
				return;
			s_Suspend = 0;
			while (s_PendingActivation.Count > 0)
			{
				GameObject[] batch = s_PendingActivation.ToArray();
				s_PendingActivation.Clear();
				foreach (GameObject go in batch)
					Activate(go);
			}
		}

		/// <summary>Destroys now: OnDisable, then OnDestroy for behaviours that had awoken; children included.</summary>
		internal static void Teardown(Object obj)
		{
			if (obj is null || obj.m_Destroyed)
				return;
			switch (obj)
			{
				case GameObject go:
					if (go.IsRunning)
						Deactivate(go);
					DestroyTree(go);
					go.transform.m_Parent?.m_Children.Remove(go.transform);
					break;
				case Transform t:
					Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the game object instead.");
					obj.m_DestroyQueued = false;
					break;
				case Component c:
					if (c is MonoBehaviour mb)
					{
						Disable(mb);
						EndBehaviour(mb);
					}
					c.m_GameObject.m_Components.Remove(c);
					c.m_Destroyed = true;
					break;
				case ScriptableObject so:
					if (so.m_EnableCalled)
					{
						so.m_EnableCalled = false;
						Send(so, "OnDisable");
					}
					Send(so, "OnDestroy");
					so.m_Destroyed = true;
					break;
				default:
					obj.m_Destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
					EndBehaviour(mb);
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
			foreach (Transform child in go.transform.m_Children.ToArray())
				DestroyTree(child.m_GameObject);
		}

		static void EndBehaviour(MonoBehaviour mb)
		{
			Scheduler.StopAll(mb);
			Scheduler.CancelInvoke(mb, null);
			if (mb.m_Awoken && !mb.m_Destroyed)
				Send(mb, "OnDestroy");
			mb.m_Destroyed = true;
		}

		// --- messages by reflection ---

		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The instance method of that name (no parameters, or one bool), private or public, nearest in the
		/// class chain of a game script or stand-in component.</summary>
		internal static MethodInfo FindMethod(Type type, string name, bool boolArg = false)
		{
			var key = (type, name, boolArg ? 1 : 0);
			if (s_Methods.TryGetValue(key, out MethodInfo found))
				return found;
			Type[] sig = boolArg ? new[] { typeof(bool) } : Type.EmptyTypes;
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				found = t.GetMethod(name, flags, null, sig, null);
				if (found != null)
					break;
			}
			s_Methods[key] = found;
			return found;
		}

		internal static object Send(Object target, string name) => Call(target, FindMethod(target.GetType(), name), null);

		internal static object Send(Object target, string name, bool arg) =>
			Call(target, FindMethod(target.GetType(), name, true), new object[] { arg });

		internal static object Call(object target, MethodInfo method, object[] args)
		{
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
