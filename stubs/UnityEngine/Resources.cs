// Stand-in for UnityEngine.Resources. Load(path) gives:
// - untyped or TextAsset: the file Resources/<path>(.json|.csv|.txt|.bytes|no extension) beside the program, or null;
// - GameObject: an empty prefab template named after the path's last part;
// - a component type: the component of the prefab already loaded at that path, if it holds one, else a "plain view"
//   prefab template (below);
// - any other asset type (Sprite, Texture2D, Material...): a blank placeholder named after the path's last part.
// A plain view is the plainest working form of a prefab: a GameObject with the component, whose null serialized
// references are filled with fresh child objects named after the fields (each field its own child, as a prefab gives
// it; a field of the type of a component it sits under gets that component; an asset type gets a placeholder),
// recursively; null strings become "", null arrays and lists empty ones, null [Serializable] class fields new
// instances. Abstract types are filled with their first concrete subtype. Objects of a plain view carry
// RectTransforms. Templates are assets: they never run a lifecycle; Instantiate makes live copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_Extensions = { ".json", ".csv", ".txt", ".bytes", "" };
		static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
		static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			if (s_Cache.TryGetValue((path, type), out Object cached) && cached)
				return cached;
			// One prefab a path: a component type asked for is taken from the prefab already loaded there, if it holds one.
			if (typeof(Component).IsAssignableFrom(type))
			{
				foreach (var pair in s_Cache)
				{
					if (pair.Key.Item1 == path && pair.Value is Component held && held && held.gameObject.FindComponent(type) is Component found)
						return s_Cache[(path, type)] = found;
				}
			}
			Object loaded = Make(path, type);
			if (loaded != null)
				s_Cache[(path, type)] = loaded;
			return loaded;
		}

		static Object Make(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				string root = Path.Combine(AppContext.BaseDirectory, "Resources");
				foreach (string ext in s_Extensions)
				{
					string file = Path.Combine(root, path + ext);
					if (File.Exists(file))
						return new TextAsset(File.ReadAllBytes(file)) { name = name };
				}
				return null;
			}
			if (type == typeof(GameObject))
				return NewViewObject(name, true, null);
			if (typeof(Component).IsAssignableFrom(type))
				return CreateView(type, name, true);
			Type concrete = Concrete(type);
			if (concrete == null)
				return null;
			var placeholder = (Object)Activator.CreateInstance(concrete, true);
			placeholder.name = name;
			return placeholder;
		}

		internal static void Reset() => s_Cache.Clear();

		// --- plain views ---

		internal static Component CreateView(Type type, string name, bool asset)
		{
			Type concrete = Concrete(type);
			if (concrete == null)
			{
				Debug.LogError("No component type can stand for '" + type.Name + "'.");
				return null;
			}
			Engine.Suspend();
			try
			{
				GameObject go = NewViewObject(name, asset, null);
				Component c = go.FindComponent(concrete) ?? go.AddComponent(concrete);
				var made = new Dictionary<Type, Object> { [type] = c, [concrete] = c };
				FillObject(go, made, 0);
				return c;
			}
			finally
			{
				Engine.EndSuspend();
			}
		}

		internal static void FillView(Component component)
		{
			Engine.Suspend();
			try
			{
				Fill(component, component.gameObject, new Dictionary<Type, Object> { [component.GetType()] = component }, 0);
			}
			finally
			{
				Engine.EndSuspend();
			}
		}

		static GameObject NewViewObject(string name, bool asset, Transform parent)
		{
			var go = new GameObject(name, asset);
			Transform.ReplaceWithRect(go);
			if (parent != null)
			{
				go.transform.m_Parent = parent;
				parent.m_Children.Add(go.transform);
			}
			return go;
		}

		static void FillObject(GameObject go, Dictionary<Type, Object> made, int depth)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is Transform))
					Fill(c, go, made, depth);
			}
		}

		static void Fill(object target, GameObject owner, Dictionary<Type, Object> made, int depth)
		{
			foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type ft = f.FieldType;
				object value = null;
				if (ft == typeof(string))
					value = "";
				else if (ft.IsArray)
					value = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					value = Activator.CreateInstance(ft);
				else if (typeof(Object).IsAssignableFrom(ft))
					value = Reference(ft, f.Name, owner, made, depth);
				else if (Cloner.IsSerializableClass(ft) && depth < 7)
				{
					value = Cloner.NewInstance(ft);
					Fill(value, owner, made, depth + 1);
				}
				if (value != null)
					f.SetValue(target, value);
			}
		}

		static Object Reference(Type type, string fieldName, GameObject owner, Dictionary<Type, Object> made, int depth)
		{
			if (type == typeof(GameObject))
				return NewViewObject(fieldName, owner.m_IsAsset, owner.transform);
			if (type == typeof(Transform) || type == typeof(RectTransform))
				return NewViewObject(fieldName, owner.m_IsAsset, owner.transform).transform;
			// A reference to the type of a component it sits under is that component (a part pointing back at its
			// owner), which also ends the recursion; any other field gets a child of its own.
			if (made.TryGetValue(type, out Object existing))
				return existing;
			Type concrete = Concrete(type);
			if (concrete == null)
				return null;
			if (typeof(Component).IsAssignableFrom(concrete))
			{
				GameObject child = NewViewObject(fieldName, owner.m_IsAsset, owner.transform);
				Component c = child.FindComponent(concrete) ?? child.AddComponent(concrete);
				FillObject(child, new Dictionary<Type, Object>(made) { [type] = c, [concrete] = c }, depth + 1);
				return c;
			}
			var placeholder = (Object)Activator.CreateInstance(concrete, true);
			placeholder.name = fieldName;
			return placeholder;
		}

		/// <summary>The type itself, or for an abstract one its nearest concrete subtype (by name among equals).</summary>
		static Type Concrete(Type type)
		{
			if (s_Concrete.TryGetValue(type, out Type found))
				return found;
			found = type;
			if (type.IsAbstract || type.IsInterface || !HasDefaultConstructor(type))
			{
				found = type.Assembly.GetTypes()
					.Where(t => !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && type.IsAssignableFrom(t) && HasDefaultConstructor(t))
					.OrderBy(t => Depth(t) - Depth(type)).ThenBy(t => t.Name, StringComparer.Ordinal)
					.FirstOrDefault();
			}
			s_Concrete[type] = found;
			return found;
		}

		static bool HasDefaultConstructor(Type t) =>
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		static int Depth(Type t)
		{
			int d = 0;
			for (; t != null; t = t.BaseType)
				d++;
			return d;
		}
	}
}
