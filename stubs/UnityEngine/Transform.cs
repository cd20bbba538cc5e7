// Stand-in for UnityEngine.Transform: the object tree (parent, ordered children, path lookups) and the position,
// rotation and scale of each object, local and composed through its parents. Re-parenting under an inactive (or
// active) parent deactivates (or activates) the object, as in Unity.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		// --- hierarchy ---

		public Transform parent => m_Parent;

		internal Transform Root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount => m_Children.Count;

		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the child list here, where
		/// Unity throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) => m_Children[index];

		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_Parent)
			{
				if (ReferenceEquals(t, parent))
					return true;
			}
			return false;
		}

		public void SetAsLastSibling()
		{
			if (m_Parent == null)
				return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Add(this);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is null || p.m_Destroyed)
				p = null;
			if (ReferenceEquals(p, m_Parent) || m_Destroyed)
				return;
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("SetParent: '" + name + "' cannot become a child of its own descendant.");
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = LossyScale();
			GameObject go = gameObject;
			bool wasRunning = go.IsRunning;
			int scene = Root.m_GameObject.m_Scene;

			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			if (p != null)
				p.m_Children.Add(this);
			else
				go.m_Scene = scene;

			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				m_LocalScale = p == null ? worldScale : DivideScale(worldScale, p.LossyScale());
			}

			bool nowRunning = go.IsRunning;
			if (!wasRunning && nowRunning)
				Engine.Activate(go);
			else if (wasRunning && !nowRunning)
				Engine.Deactivate(go);
		}

		/// <summary>A child by name, or a descendant by relative path "a/b/c"; inactive ones included.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_Children)
				{
					if (child.m_GameObject.m_Name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string n) => Find(n);

		// --- placement ---

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = FromToRotation(Vector3.up, value); }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			return DivideScale(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
			return DivideScale(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// --- helpers ---

		internal Vector3 LossyScale()
		{
			// Local scales are multiplied axis by axis, with no regard to rotations between the
			// levels, whereas Unity's lossyScale comes from the world matrix and skews under a
			// rotated, scaled parent. SetParent with worldPositionStays therefore keeps the world
			// scale only when no rotation lies between the levels.
			Vector3 s = m_LocalScale;
			for (Transform t = m_Parent; t != null; t = t.m_Parent)
				s = Vector3.Scale(s, t.m_LocalScale);
			return s;
		}

		static Vector3 DivideScale(Vector3 v, Vector3 s) =>
			new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

		static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = from.normalized, b = to.normalized;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.sqrMagnitude < 1e-6f)
					axis = Vector3.Cross(Vector3.up, a);
				return Quaternion.AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Quaternion.Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		/// <summary>AddComponent&lt;RectTransform&gt;: the object's Transform is swapped for a RectTransform in place.</summary>
		internal static RectTransform ReplaceWithRect(GameObject go)
		{
			Transform old = go.transform;
			var rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
				old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			go.m_Components[0] = rt;
			old.m_Destroyed = true;
			return rt;
		}
	}
}
