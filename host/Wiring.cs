// What a scene file holds, done in code: objects, components named by their game type, and the inspector values
// set on their serialized fields. Game types are looked up by name, as a scene file names its scripts, so the host
// builds whatever part of the game compiles; a type that is not in the build is reported once and skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	static class Wire
	{
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Assembly s_Game = Assembly.Load(new AssemblyName("Game"));
		static readonly HashSet<string> s_Missing = new HashSet<string>();

		/// <summary>The scene's own object for each component type it places; plain views that made another get this one.</summary>
		static readonly Dictionary<Type, Component> s_SceneObjects = new Dictionary<Type, Component>();

		public static Type GameType(string name)
		{
			Type type = s_Game.GetType(name) ?? typeof(GameObject).Assembly.GetType(name);
			if (type == null && s_Missing.Add(name))
				Console.WriteLine("[host] not in the build: " + name);
			return type;
		}

		public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f, bool active = true, string tag = null)
		{
			var go = new GameObject(name);
			// UI objects (under a canvas) carry RectTransforms.
			if (parent is RectTransform || name == "Canvas")
				go.AddComponent<RectTransform>();
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.transform.localPosition = new Vector3(x, y, z);
			if (tag != null)
				go.tag = tag;
			if (!active)
				go.SetActive(false);
			return go;
		}

		/// <summary>Adds the component of that game or engine type (or returns the one the object has).</summary>
		public static Component Add(GameObject go, string typeName)
		{
			Type type = GameType(typeName);
			if (type == null)
				return null;
			return Comp(go, type) ?? go.AddComponent(type);
		}

		/// <summary>Adds the component as the scene's one object of its type (a manager, a singleton, a HUD panel).</summary>
		public static Component One(GameObject go, string typeName) => Single(Add(go, typeName));

		public static Component Single(object component)
		{
			if (component is Component c && !s_SceneObjects.ContainsKey(c.GetType()))
				s_SceneObjects[c.GetType()] = c;
			return component as Component;
		}

		public static Component Comp(GameObject go, Type type) => go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);

		public static Component Comp(GameObject go, string typeName)
		{
			Type type = GameType(typeName);
			return type == null ? null : Comp(go, type);
		}

		public static T Add<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

		/// <summary>An inspector value: a serialized field (public or private, along the class chain); a list of
		/// components becomes an array or list of the field's element type.</summary>
		public static void Set(object target, string field, object value)
		{
			if (target == null)
				return;
			FieldInfo f = FindField(target.GetType(), field);
			if (f == null)
			{
				Console.WriteLine("[host] no field " + target.GetType().Name + "." + field);
				return;
			}
			f.SetValue(target, Convert(value, f.FieldType));
		}

		public static object Get(object target, string field) => target == null ? null : FindField(target.GetType(), field)?.GetValue(target);

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, InstanceFields);
				if (f != null)
					return f;
			}
			return null;
		}

		static object Convert(object value, Type to)
		{
			if (value is IList list && !to.IsInstanceOfType(value))
			{
				Type element = to.IsArray ? to.GetElementType() : to.GetGenericArguments()[0];
				Array array = Array.CreateInstance(element, list.Count);
				for (int i = 0; i < list.Count; i++)
					array.SetValue(Convert(list[i], element), i);
				return to.IsArray ? array : Activator.CreateInstance(to, array);
			}
			if (value is Component c && to == typeof(GameObject))
				return c.gameObject;
			if (value is GameObject go && typeof(Component).IsAssignableFrom(to))
				return Comp(go, to);
			if (value is string s && to.IsEnum)
				return Enum.Parse(to, s);
			return value;
		}

		/// <summary>Fills the component's null serialized references with plain views; an array the code sizes itself
		/// (new GameObject[5]) gets a fresh child for each empty element, as the prefab holds one there.</summary>
		public static void Fill(Component c)
		{
			if (c == null)
				return;
			Engine.FillPlainView(c);
			foreach (Component part in c.GetComponentsInChildren<Component>(true))
			{
				if (part is Transform)
					continue;
				for (Type t = part.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(InstanceFields))
					{
						if (!f.FieldType.IsArray || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !(f.GetValue(part) is Array array))
							continue;
						Type element = f.FieldType.GetElementType();
						for (int i = 0; i < array.Length; i++)
						{
							if (Record(element))
							{
								array.SetValue(FillRecord(part.gameObject, f.Name + i, array.GetValue(i) ?? Activator.CreateInstance(element, true)), i);
								continue;
							}
							if (array.GetValue(i) != null || !IsReference(element))
								continue;
							array.SetValue(View(part.gameObject, f.Name + i, element), i);
						}
					}
				}
			}
		}

		static bool IsReference(Type type) => type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract;

		/// <summary>A serializable struct or class of the game's (an element of a prefab's array: a row of references).</summary>
		static bool Record(Type type) => type.Assembly == s_Game && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsEnum
			&& type.IsDefined(typeof(SerializableAttribute), false);

		/// <summary>A fresh child of the owner (an asset child under a prefab) with a plain-view component of the type.</summary>
		static UnityEngine.Object View(GameObject owner, string name, Type type)
		{
			GameObject child = Get(owner, "m_IsAsset") is true ? AssetChild(owner, name) : Obj(name, owner.transform);
			if (type == typeof(GameObject))
				return child;
			Component made = Add(child, type.FullName);
			Engine.FillPlainView(made);
			return made;
		}

		/// <summary>The record's empty references, each a child of its own, as the prefab holds them.</summary>
		static object FillRecord(GameObject owner, string name, object record)
		{
			foreach (FieldInfo f in record.GetType().GetFields(InstanceFields))
			{
				if (IsReference(f.FieldType) && f.GetValue(record) == null)
					f.SetValue(record, View(owner, name + "." + f.Name, f.FieldType));
			}
			return record;
		}

		/// <summary>A prefab: the plain-view asset of a component type (Resources.Load of that type).</summary>
		public static GameObject Prefab(string typeName, string path)
		{
			Type type = GameType(typeName);
			if (type == null)
				return null;
			MethodInfo load = typeof(Resources).GetMethods().First(m => m.Name == "Load" && m.IsGenericMethod && m.GetParameters().Length == 1);
			var c = (Component)load.MakeGenericMethod(type).Invoke(null, new object[] { path });
			return c != null ? c.gameObject : null;
		}

		/// <summary>A child object of a prefab (an asset object: it never runs a lifecycle; copies of the prefab do).</summary>
		public static GameObject AssetChild(GameObject prefab, string name)
		{
			string path = prefab.name + "/" + name;
			for (Transform t = prefab.transform.parent; t != null; t = t.parent)
				path = t.name + "/" + path;
			GameObject child = Resources.Load<GameObject>(path);
			child.transform.SetParent(prefab.transform, false);
			return child;
		}

		public static void OnClick(GameObject go, Action action)
		{
			var button = Add<UnityEngine.UI.Button>(go);
			button.onClick.AddListener(() => action());
		}

		/// <summary>A prefab's persistent listener: the object's Button click, else its TappableComponent's tap, calls
		/// the method on the receiver. Instantiate points the receiver at the copy's own component; runtime listeners
		/// are not copied, so each copy adds its own as it wakes.</summary>
		public static void PrefabListener(GameObject go, Component receiver, string method)
		{
			var listener = go.AddComponent<Listener>();
			listener.receiver = receiver;
			listener.method = method;
		}

		sealed class Listener : MonoBehaviour
		{
			public Component receiver;
			public string method;

			void Awake()
			{
				if (GetComponent<UnityEngine.UI.Button>() is UnityEngine.UI.Button button)
					button.onClick.AddListener(() => Call(receiver, method));
				else if (Get(Comp(gameObject, "TappableComponent"), "m_OnTappedEvent") is UnityEngine.Events.UnityEvent<GameObject> tapped)
					tapped.AddListener(_ => Call(receiver, method));
			}
		}

		/// <summary>Calls a public method of a game component, as a persistent listener does.</summary>
		public static void Call(Component target, string method, params object[] args)
		{
			if (target == null)
				return;
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
			if (m == null)
				Console.WriteLine("[host] no method " + target.GetType().Name + "." + method);
			else
				m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		/// <summary>A persistent listener: the button calls that public method of the target, with the given arguments.</summary>
		public static void OnClick(GameObject go, Component target, string method, params object[] args)
		{
			if (target == null)
				return;
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, null, args.Select(a => a?.GetType() ?? typeof(GameObject)).ToArray(), null)
				?? target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
			if (m == null)
			{
				Console.WriteLine("[host] no method " + target.GetType().Name + "." + method);
				return;
			}
			OnClick(go, () => m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null));
		}

		/// <summary>Forgets the scene objects of a scene about to be built.</summary>
		public static void BeginScene() => s_SceneObjects.Clear();

		/// <summary>
		/// A plain view fills each reference with a fresh object; where that made a second one of a type the scene
		/// places itself (a second HotelManager, TelegramController...), the reference is pointed at the scene's own,
		/// and the spare is switched off before it wakes, as a scene holds one of each.
		/// </summary>
		public static void EndScene(IEnumerable<GameObject> roots)
		{
			var spares = new HashSet<GameObject>();
			foreach (GameObject root in roots)
			{
				foreach (Component c in root.GetComponentsInChildren<Component>(true))
				{
					if (c == null || c is Transform)
						continue;
					for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					{
						foreach (FieldInfo f in t.GetFields(InstanceFields))
						{
							if (f.IsInitOnly || !typeof(Component).IsAssignableFrom(f.FieldType)
								|| !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
								continue;
							var value = f.GetValue(c) as Component;
							if (value == null || !s_SceneObjects.TryGetValue(value.GetType(), out Component own) || own == value || own == c)
								continue;
							if (!f.FieldType.IsInstanceOfType(own))
								continue;
							f.SetValue(c, own);
							spares.Add(value.gameObject);
						}
					}
				}
			}
			foreach (GameObject spare in spares)
			{
				if (!s_SceneObjects.Values.Any(own => own.gameObject == spare))
					spare.SetActive(false);
			}
		}

		/// <summary>The live, active object so named (a path "a/b" is allowed; "NAME[2]" is the second of the active
		/// siblings so named, in the hierarchy's order, as the editor's hierarchy window lists them).</summary>
		public static GameObject Find(string name)
		{
			int open = name.EndsWith("]") ? name.LastIndexOf('[') : -1;
			GameObject go = GameObject.Find(open > 0 ? name.Substring(0, open) : name);
			if (go != null && open > 0 && go.transform.parent is Transform parent)
			{
				string own = go.name;
				int index = int.Parse(name.Substring(open + 1, name.Length - open - 2));
				go = Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject)
					.Where(c => c.name == own && c.activeInHierarchy).ElementAtOrDefault(index - 1);
			}
			if (go == null)
				Console.WriteLine("[host] no active object named " + name);
			return go;
		}
	}
}
