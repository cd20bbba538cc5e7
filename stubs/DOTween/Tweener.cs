// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): Tweener, a tween of one value, and (internal)
// TweenerCore<T>, which tweens a value through a getter and a setter.
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public abstract class Tweener : Tween
	{
		internal Tweener()
		{
			easeType = Ease.OutQuad; // DOTween's default ease for tweeners
		}
	}

	internal sealed class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> m_Getter;
		readonly DOSetter<T> m_Setter;
		readonly Func<T, T, float, T> m_Lerp;
		readonly Func<T, T, T> m_FixEnd;
		T m_Start;
		T m_End;

		/// <param name="fixEnd">Optional: maps (start, end) to the end actually reached (shortest rotation).</param>
		internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
			Func<T, T, float, T> lerp, Func<T, T, T> fixEnd = null)
		{
			this.target = target;
			this.duration = duration < 0f ? 0f : duration;
			m_Getter = getter;
			m_Setter = setter;
			m_End = endValue;
			m_Lerp = lerp;
			m_FixEnd = fixEnd;
		}

		internal override void Startup()
		{
			if (TargetLost()) throw new InvalidOperationException("tween target destroyed");
			m_Start = m_Getter();
			if (m_FixEnd != null) m_End = m_FixEnd(m_Start, m_End);
		}

		internal override void Render(int loopIndex, float pos, bool internalCallbacks)
		{
			if (TargetLost()) throw new InvalidOperationException("tween target destroyed");
			float t = pos;
			if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) t = duration - pos;
			float f = duration > 0f ? EaseCurve.Evaluate(easeType, t / duration, easeOvershoot) : 1f;
			m_Setter(m_Lerp(m_Start, m_End, f));
		}
	}
}
