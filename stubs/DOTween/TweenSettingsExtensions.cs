// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): TweenSettingsExtensions, the chained settings of a
// tween and the building of a sequence.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active) t.easeType = ease;
			return t;
		}

		/// <summary>overshoot: the overshoot of Back eases, the amplitude of Elastic eases.</summary>
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
		{
			if (t != null && t.active)
			{
				t.easeType = ease;
				t.easeOvershoot = overshoot;
			}
			return t;
		}

		/// <summary>-1 loops forever; no effect once the tween has started.</summary>
		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t != null && t.active && !t.startedUp) t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t != null && t.active && !t.startedUp)
			{
				t.loops = loops == 0 ? 1 : loops;
				t.loopType = loopType;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null && t.active) t.onUpdate = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			if (s != null) s.Add(s.duration, t, null);
			return s;
		}

		/// <summary>Inserts the tween at the position of the last tween or callback added.</summary>
		public static Sequence Join(this Sequence s, Tween t)
		{
			if (s != null) s.Add(s.lastInsertTime, t, null);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (s != null && callback != null) s.Add(s.duration, null, callback);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (s != null) s.AddInterval(interval);
			return s;
		}
	}
}
