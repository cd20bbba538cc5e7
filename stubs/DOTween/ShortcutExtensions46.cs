// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x, DOTween46 uGUI module): ShortcutExtensions46, the DO*
// shortcuts on uGUI types.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions46
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return new TweenerCore<Vector2>(target, () => target.anchoredPosition,
				x => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x,
				endValue, duration, (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t));
		}

		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return new TweenerCore<Color>(target, () => target.color, x => target.color = x, endValue, duration,
				(a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t));
		}
	}
}
