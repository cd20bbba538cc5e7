// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): the DOTween static class (creation, and
// operations by target).
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public class DOTween
	{
		/// <summary>Recycling and log settings have no effect here; tweens always run in safe mode.</summary>
		public static void Init(bool? recycleAllByDefault, bool? useSafeMode, LogBehaviour? logBehaviour)
		{
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new TweenerCore<float>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		/// <summary>Completes the tweens with this target (not those with infinite loops); returns how many.</summary>
		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.ActiveRootTweens())
			{
				if (!t.active || !ReferenceEquals(t.target, targetOrId) || t.loops < 0 || t.isComplete) continue;
				t.DoComplete(withCallbacks);
				count++;
			}
			return count;
		}

		/// <summary>Kills the tweens with this target, completing them first if asked; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.ActiveRootTweens())
			{
				if (!t.active || !ReferenceEquals(t.target, targetOrId)) continue;
				t.DoKill(complete);
				count++;
			}
			return count;
		}

		public static int KillAll(bool complete = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.ActiveRootTweens())
			{
				if (!t.active) continue;
				t.DoKill(complete);
				count++;
			}
			return count;
		}

		/// <summary>The active tweens with this target, or null if there are none.</summary>
		public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
		{
			List<Tween> found = TweenManager.ActiveRootTweens().FindAll(t => ReferenceEquals(t.target, target) && (!playingOnly || t.isPlaying));
			return found.Count > 0 ? found : null;
		}
	}
}
