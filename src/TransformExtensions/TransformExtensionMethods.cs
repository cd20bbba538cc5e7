using UnityEngine;

namespace TransformExtensions
{
	/// <summary> Sets one component of a transform's scale or position, keeping the others. </summary>
	public static class TransformExtensionMethods
	{
		public static void SetLocalScaleX(this Transform transform, float x)
		{
			Vector3 scale = transform.localScale;
			scale.x = x;
			transform.localScale = scale;
		}

		public static void SetLocalScaleY(this Transform transform, float y)
		{
			Vector3 scale = transform.localScale;
			scale.y = y;
			transform.localScale = scale;
		}

		public static void SetAnchoredPositionY(this RectTransform transform, float y)
		{
			Vector2 position = transform.anchoredPosition;
			position.y = y;
			transform.anchoredPosition = position;
		}

		/// <summary> The rect of the parent RectTransform; an empty rect without one. </summary>
		public static Rect GetParentRect(this RectTransform transform)
		{
			RectTransform parent = transform.parent as RectTransform;
			return null == parent ? new Rect() : parent.rect;
		}
	}
}
