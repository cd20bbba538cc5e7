// Part of the UnityEngine.Object stand-in: Instantiate's deep copy. The object tree is copied (names, tags, layers,
// active flags, transforms, every component); then each copy gets its original's serialized data, as Unity copies
// it: for game scripts the public and [SerializeField] fields of serializable types, for the engine stand-ins' own
// components every field but delegates and [NonSerialized] ones. References to objects inside the copied tree point
// at the copies, others stay shared; arrays, lists and [Serializable] class and struct instances are copied. Awake/OnEnable run
// for the copies once the copy is complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
		{
			if (original is null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				// This is a shallow copy, so lists and other reference fields stay shared with the
				// original; Unity copies the serialized data.
				var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.m_DestroyQueued = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			Engine.Suspend();
			try
			{
				root = CopyTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component c)
						CopyComponent(c, (Component)pair.Value, map);
				}
				root.m_Name = source.m_Name + "(Clone)";
				Transform t = root.transform, st = source.transform;
				if (parent is null || parent.m_Destroyed)
				{
					t.m_LocalPosition = st.position;
					t.m_LocalRotation = st.rotation;
				}
				else
				{
					t.m_Parent = parent;
					parent.m_Children.Add(t);
					if (worldPositionStays)
					{
						t.position = st.position;
						t.rotation = st.rotation;
					}
				}
				if (placement != null)
				{
					t.position = placement.Item1;
					t.rotation = placement.Item2;
				}
				Engine.Activate(root);
			}
			finally
			{
				Engine.EndSuspend();
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.m_Name, false);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			if (source.transform is RectTransform)
				Transform.ReplaceWithRect(go);
			for (int i = 1; i < source.m_Components.Count; i++)
			{
				Component sc = source.m_Components[i];
				var cc = (Component)Activator.CreateInstance(sc.GetType(), true);
				cc.m_GameObject = go;
				go.m_Components.Add(cc);
				if (cc is MonoBehaviour mb)
					Engine.s_Behaviours.Add(mb);
				map[sc] = cc;
			}
			map[source.transform] = go.transform;
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject copy = CopyTree(child.m_GameObject, map);
				copy.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(copy.transform);
			}
			return go;
		}

		static void CopyComponent(Component source, Component copy, Dictionary<Object, Object> map)
		{
			if (source is Transform st)
			{
				var ct = (Transform)copy;
				ct.m_LocalPosition = st.m_LocalPosition;
				ct.m_LocalRotation = st.m_LocalRotation;
				ct.m_LocalScale = st.m_LocalScale;
			}
			if (source is Behaviour sb)
				((Behaviour)copy).m_Enabled = sb.m_Enabled;
			CopyFields(source, copy, map, 0);
		}

		static void CopyFields(object source, object copy, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && !IsCore(t); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (engine ? f.IsLiteral || IsNonSerialized(f) || IsDelegateLike(f.FieldType) : !IsSerialized(f))
						continue;
					f.SetValue(copy, CopyValue(f.GetValue(source), map, depth));
				}
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _:
				case Delegate _:
					return value;
				case Array a:
					Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
						arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
					return arr;
			}
			Type type = value.GetType();
			if (type.IsValueType && IsSerializableStruct(type) && depth < 8)
			{
				// A game struct's references to the original's parts point at the copy's, as for a class.
				object copy = RuntimeHelpers.GetObjectValue(value);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			if (type.IsValueType)
				return value;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (IsSerializableClass(type) && depth < 8)
			{
				object copy = NewInstance(type);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}

		// --- what Unity serializes ---

		static bool IsCore(Type t) =>
			t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
			|| t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object);

		static bool IsNonSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

		static bool IsDelegateLike(Type t)
		{
			if (t.IsArray)
				t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				t = t.GetGenericArguments()[0];
			return typeof(Delegate).IsAssignableFrom(t);
		}

		/// <summary>A game script's field that Unity serializes: public or [SerializeField], of a serializable type.</summary>
		static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !IsNonSerialized(f)
			&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);

		static bool IsSerializableType(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && !t.IsGenericType)
				|| typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t);
		}

		static bool IsSerializableStruct(Type t) =>
			!t.IsPrimitive && !t.IsEnum && t.Assembly != typeof(Object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);

		internal static bool IsSerializableClass(Type t) =>
			t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
			&& !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);

		/// <summary>The serialized fields of a game script or data class, along its class chain.</summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (IsSerialized(f))
						yield return f;
				}
			}
		}

		internal static object NewInstance(Type t) =>
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: RuntimeHelpers.GetUninitializedObject(t);
	}
}
