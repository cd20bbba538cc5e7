// Stand-in for UnityEngine.RectTransform: a Transform with a UI rectangle (anchors, pivot, size). No layout runs;
// rect, anchoredPosition and the offsets follow Unity's formulas from the parent rectangle (none at a root).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// The pivot is fixed at the centre in this stub; Unity's pivot can be set.
		/// </summary>
		public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		internal RectTransform() { }

		Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

		public Rect rect
		{
			get
			{
				Vector2 parentSize = ParentRect.size;
				var size = new Vector2(
					sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x,
					sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		// The point in the parent's rectangle that anchoredPosition is measured from.
		Vector2 AnchorReference
		{
			get
			{
				Rect r = ParentRect;
				return new Vector2(
					r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
					r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)m_LocalPosition - AnchorReference; }
			set
			{
				Vector2 p = AnchorReference + value;
				m_LocalPosition = new Vector3(p.x, p.y, m_LocalPosition.z);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Scale(offset, pivot);
			}
		}

		/// <summary>
		/// Ignores the axis argument and always sets the width, unlike Unity, which sizes along the
		/// given axis.
		/// </summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 d = sizeDelta;
			d.x = size - ParentRect.size.x * (anchorMax.x - anchorMin.x);
			sizeDelta = d;
		}

		static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
	}
}
