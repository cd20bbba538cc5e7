// Stand-in for DOTween (Demigiant, DG.Tweening 1.1.x): the ease curves (Robert Penner's equations) for the
// eases the game uses. Not a DOTween type; internal to the stand-in.
using System;

namespace DG.Tweening
{
	internal static class EaseCurve
	{
		/// <summary>Eased fraction for t in 0..1; may leave 0..1 for Back and Elastic.</summary>
		internal static float Evaluate(Ease ease, float t, float overshoot)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			float s = overshoot;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.OutQuad: return -t * (t - 2f);
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
				case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				case Ease.InOutBack:
					s *= 1.525f;
					t *= 2f;
					if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
					t -= 2f;
					return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
				case Ease.OutElastic:
				{
					// overshoot is the amplitude here; the period is 0.3 of the tween.
					const float p = 0.3f;
					float a = s;
					float shift;
					if (a < 1f) { a = 1f; shift = p / 4f; }
					else shift = p / (2f * (float)Math.PI) * (float)Math.Asin(1f / a);
					return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * (2 * Math.PI) / p) + 1f;
				}
				default: return t;
			}
		}
	}
}
