// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): TweenExtensions, the control methods on a tween.
// As in DOTween, calling them on null or on a killed tween does nothing.
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		/// <summary>Sends the tween to its end (no effect with infinite loops); OnComplete is called.</summary>
		public static void Complete(this Tween t)
		{
			if (t == null) return;
			t.DoComplete(false);
		}

		/// <summary>Sends the tween to a time position (loops included); plays it from there if andPlay, else pauses it.</summary>
		public static void Goto(this Tween t, float to, bool andPlay = false)
		{
			if (t == null) return;
			t.DoGoto(to, andPlay);
		}

		/// <summary>False for a killed tween.</summary>
		public static bool IsComplete(this Tween t)
		{
			if (t == null || !t.active) return false;
			return t.isComplete;
		}

		/// <summary>Kills the tween; with complete, sends it to its end first (calling OnComplete).</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null) return;
			t.DoKill(complete);
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced && !t.isComplete) t.isPlaying = true;
			return t;
		}
	}
}
