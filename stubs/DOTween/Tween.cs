// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): Tween, the base of Tweener and Sequence.
// Tweens run in the engine stand-in's simulated time (see TweenManager): a tween starts (captures its start
// value) at its first update, moves over its duration with its ease and loops, sets its end value, then calls
// OnComplete, and is killed at the end of that update.
using System;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object target;
		internal float duration;          // one loop
		internal int loops = 1;           // -1: infinite
		internal LoopType loopType = LoopType.Restart;
		internal Ease easeType;
		internal float easeOvershoot = 1.70158f;
		internal TweenCallback onComplete;
		internal TweenCallback onUpdate;

		internal bool active = true;
		internal bool isPlaying = true;   // autoplay
		internal bool isComplete;
		internal bool startedUp;
		internal Sequence sequenceParent; // set when nested in a Sequence, which then controls it

		internal int completedLoops;
		internal float position;          // within the current loop

		internal Tween()
		{
			TweenManager.Add(this);
		}

		internal bool isSequenced { get { return sequenceParent != null; } }

		internal Tween root { get { Tween t = this; while (t.sequenceParent != null) t = t.sequenceParent; return t; } }

		/// <summary>Captures start values; called once, at the first update or Goto.</summary>
		internal abstract void Startup();

		/// <summary>Applies the tween at the given loop and position within that loop.</summary>
		internal abstract void Render(int loopIndex, float pos, bool internalCallbacks);

		internal bool TargetLost()
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return !ReferenceEquals(o, null) && o == null;
		}

		internal float fullPosition { get { return completedLoops * duration + position; } }

		internal void Advance(float dt)
		{
			if (!isPlaying || isComplete) return;
			MoveTo(fullPosition + dt, true, true);
			if (active && onUpdate != null && !isComplete) TweenManager.Invoke(onUpdate);
		}

		/// <summary>Moves a root tween to a position over all its loops; completes it at the end.</summary>
		internal void MoveTo(float fullPos, bool internalCallbacks, bool completeCallback)
		{
			if (!startedUp)
			{
				startedUp = true;
				Startup();
				if (!active) return;
			}
			if (fullPos < 0f) fullPos = 0f;
			float total = loops < 0 ? float.PositiveInfinity : duration * loops;
			if (fullPos >= total)
			{
				completedLoops = loops;
				position = duration;
				Render(loops - 1, duration, internalCallbacks);
				if (!active) return;
				if (onUpdate != null) TweenManager.Invoke(onUpdate);
				isComplete = true;
				isPlaying = false;
				if (completeCallback && onComplete != null) TweenManager.Invoke(onComplete);
				TweenManager.Despawn(this);
				return;
			}
			int loop = duration > 0f ? (int)(fullPos / duration) : 0;
			completedLoops = loop;
			position = fullPos - loop * duration;
			Render(loop, position, internalCallbacks);
		}

		/// <summary>Moves a nested tween to a local time within its parent sequence (its loops included).</summary>
		internal void RenderNested(float local, bool internalCallbacks)
		{
			if (!startedUp)
			{
				startedUp = true;
				Startup();
			}
			int n = loops < 0 ? 1 : loops;
			int loop;
			float pos;
			if (duration <= 0f || local >= duration * n)
			{
				loop = n - 1;
				pos = duration;
			}
			else
			{
				loop = (int)(local / duration);
				pos = local - loop * duration;
			}
			Render(loop, pos, internalCallbacks);
			if (internalCallbacks && onUpdate != null) TweenManager.Invoke(onUpdate);
		}

		internal float nestedDuration { get { return duration * (loops < 0 ? 1 : loops); } }

		internal void DoComplete(bool withCallbacks)
		{
			if (!active || isSequenced || loops < 0 || isComplete) return;
			try { MoveTo(float.MaxValue, withCallbacks, true); }
			catch (Exception) { TweenManager.Kill(this); }
		}

		internal void DoKill(bool complete)
		{
			if (!active || isSequenced) return;
			if (complete) DoComplete(true);
			TweenManager.Kill(this);
		}

		internal void DoGoto(float to, bool andPlay)
		{
			if (!active || isSequenced || isComplete) return;
			try { MoveTo(to, true, true); }
			catch (Exception) { TweenManager.Kill(this); return; }
			if (active && !isComplete) isPlaying = andPlay;
		}
	}
}
