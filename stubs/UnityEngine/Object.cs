// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares equal to null
// (overloaded ==, != and the implicit bool), Destroy takes effect at the end of the frame, Instantiate deep-copies an
// object tree (see Cloner.cs), and the Find* lookups search the live (non-asset) objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;

		public string name
		{
			get { return this is Component c ? c.gameObject.m_Name : m_Name; }
			set { if (this is Component c) c.gameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => o is null || o.m_Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			if (x is null || y is null)
				return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		public override bool Equals(object other) => other is null ? m_Destroyed : ReferenceEquals(this, other);

		public override int GetHashCode() => base.GetHashCode();

		// --- destruction ---

		/// <summary>Destroys the object at the end of the current frame (components and whole object trees).</summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.m_DestroyQueued)
				return;
			obj.m_DestroyQueued = true;
			Engine.s_PendingDestroy.Add(obj);
		}

		public static void DestroyObject(Object obj) => Destroy(obj);

		public static void DestroyImmediate(Object obj) => Engine.Teardown(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (IsNull(go))
				return;
			go.transform.Root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
		}

		// --- copies ---

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object =>
			(T)Cloner.Clone(original, parent, false, null);

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			(T)Cloner.Clone(original, parent, worldPositionStays, null);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Cloner.Clone(original, null, true, Tuple.Create(position, rotation));

		// --- lookups over the live objects (active ones only, as in Unity) ---

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in FindAll(type))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (Object o in FindAll(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in Engine.s_Objects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					yield return go;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}
	}
}
