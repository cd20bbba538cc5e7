// Stand-in for UnityEngine.GameObject: a named node holding components, the first always its Transform.
// Activation runs the MonoBehaviour lifecycle (Awake/OnEnable, OnDisable); component lookups take any type,
// interfaces included. Objects created by the Resources stand-in are assets (prefab templates): they take part
// in lookups on themselves but never run a lifecycle and are not found by GameObject.Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal readonly bool m_IsAsset;
		/// <summary>Scene handle; meaningful on root objects (children belong to their root's scene).</summary>
		internal int m_Scene;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			m_Name = name ?? "";
			m_IsAsset = asset;
			var t = new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			if (!asset)
			{
				m_Scene = SceneManagement.SceneManager.SceneForNewObject();
				Engine.s_Objects.Add(this);
			}
		}

		public GameObject gameObject => this;

		public Transform transform => (Transform)m_Components[0];

		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored here. Unity instead throws for a tag that is not defined in the
			// project's tag list.
			set { m_Tag = value; }
		}

		/// <summary>
		/// An undefined tag just compares false in this stub. Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) => m_Tag == tag;

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed)
					return false;
				for (Transform t = transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return true;
			}
		}

		/// <summary>Live in a scene and active: its enabled behaviours receive the lifecycle messages.</summary>
		internal bool IsRunning => !m_IsAsset && activeInHierarchy;

		public void SetActive(bool value)
		{
			// Calling this on a destroyed object returns silently here. Unity throws
			// MissingReferenceException.
			if (m_ActiveSelf == value || m_Destroyed)
				return;
			bool was = IsRunning;
			m_ActiveSelf = value;
			bool now = IsRunning;
			if (!was && now)
				Engine.Activate(this);
			else if (was && !now)
				Engine.Deactivate(this);
		}

		// --- components ---

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform))
				return transform;
			if (type == typeof(RectTransform))
				return transform as RectTransform ?? Transform.ReplaceWithRect(this);
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent: '" + type.Name + "' is not a component type that can be added.");
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (needed != null && !needed.IsAbstract && !needed.IsInterface && FindComponent(needed) == null)
						AddComponent(needed);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb && !m_IsAsset)
				Engine.s_Behaviours.Add(mb);
			if (IsRunning)
				Engine.Activate(this);
			return c;
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T t)
					return t;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T t)
					list.Add(t);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list, false);
			return list.ToArray();
		}

		static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return false;
			foreach (Component c in go.m_Components)
			{
				if (c is T t)
				{
					list.Add(t);
					if (firstOnly)
						return true;
				}
			}
			foreach (Transform child in go.transform.m_Children)
			{
				if (Collect(child.m_GameObject, includeInactive, list, firstOnly))
					return true;
			}
			return false;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy)
					continue;
				T found = t.m_GameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		// --- scene lookups (active, live objects only) ---

		/// <summary>By name, or by path "a/b/c" (a leading '/' anchors at a root object).</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.s_Objects)
			{
				if (go.m_Destroyed || go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy)
					continue;
				Transform t = go.transform;
				int i = parts.Length - 2;
				for (; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t == null || t.m_GameObject.m_Name != parts[i])
						break;
				}
				if (i < 0 && (!name.StartsWith("/") || t.m_Parent == null))
					return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.s_Objects)
			{
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
