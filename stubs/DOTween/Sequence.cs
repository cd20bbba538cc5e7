// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): Sequence, a timeline of nested tweens, intervals and
// callbacks. Nested tweens are controlled by the sequence only; each starts (captures its start value) when
// the playhead first reaches it. The sequence's ease maps its whole timeline (default Linear). On a Restart
// loop the nested tweens are rewound to their start.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			internal float start;
			internal Tween tween;
			internal TweenCallback callback;
			internal bool done;  // completed / fired in the current loop
		}

		readonly List<Item> m_Items = new List<Item>();
		float m_LastInsertTime;
		float m_PrevTime;
		int m_RenderLoop;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void Add(float start, Tween t, TweenCallback callback)
		{
			// As in DOTween, a sequence is locked once it has started; a nested tween can't be reused.
			if (startedUp || !active) return;
			if (t != null)
			{
				if (!t.active || t.isSequenced || t.startedUp) return;
				TweenManager.RemoveFromActive(t);
				t.sequenceParent = this;
				t.isPlaying = false;
				if (t.loops < 0) t.loops = 1;
				duration = Math.Max(duration, start + t.nestedDuration);
			}
			else
			{
				duration = Math.Max(duration, start);
			}
			m_Items.Add(new Item { start = start, tween = t, callback = callback });
			m_LastInsertTime = start;
		}

		internal void AddInterval(float interval)
		{
			if (startedUp || !active) return;
			duration += interval;
		}

		internal float lastInsertTime { get { return m_LastInsertTime; } }

		internal override void Startup()
		{
		}

		internal override void Render(int loopIndex, float pos, bool internalCallbacks)
		{
			if (loopIndex != m_RenderLoop)
			{
				RenderSpan(m_PrevTime, duration, internalCallbacks);
				if (!active) return;
				Rewind();
				m_RenderLoop = loopIndex;
			}
			float time = 0f;
			if (duration > 0f)
			{
				float f = EaseCurve.Evaluate(easeType, pos / duration, easeOvershoot);
				time = Math.Max(0f, Math.Min(1f, f)) * duration;
			}
			RenderSpan(m_PrevTime, time, internalCallbacks);
			m_PrevTime = time;
		}

		void RenderSpan(float from, float to, bool internalCallbacks)
		{
			float lo = Math.Min(from, to);
			float hi = Math.Max(from, to);
			foreach (Item item in m_Items)
			{
				if (!active) return;
				if (item.tween == null)
				{
					if (!item.done && item.start <= to)
					{
						item.done = true;
						if (internalCallbacks && item.callback != null) TweenManager.Invoke(item.callback);
					}
					continue;
				}
				float d = item.tween.nestedDuration;
				if (item.start > hi) continue;
				if (item.start + d < lo && item.done) continue;
				float local = Math.Max(0f, Math.Min(d, to - item.start));
				item.tween.RenderNested(local, internalCallbacks);
				if (local >= d && !item.done)
				{
					item.done = true;
					item.tween.isComplete = true;
					if (internalCallbacks && item.tween.onComplete != null) TweenManager.Invoke(item.tween.onComplete);
				}
			}
		}

		void Rewind()
		{
			for (int i = m_Items.Count - 1; i >= 0; i--)
			{
				Item item = m_Items[i];
				item.done = false;
				if (item.tween != null && item.tween.startedUp)
				{
					item.tween.isComplete = false;
					item.tween.RenderNested(0f, false);
				}
			}
			m_PrevTime = 0f;
		}

		internal void DeactivateNested()
		{
			foreach (Item item in m_Items)
			{
				if (item.tween == null) continue;
				item.tween.active = false;
			}
		}
	}
}
