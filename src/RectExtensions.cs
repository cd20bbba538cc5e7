using UnityEngine;

/// <summary> Rect helpers the engine's Rect lacks. </summary>
public static class RectExtensions
{
	/// <summary> True when the other rect lies wholly inside this one (edges may touch). </summary>
	public static bool Contains(this Rect rect, Rect other)
	{
		return other.xMin >= rect.xMin && other.xMax <= rect.xMax && other.yMin >= rect.yMin && other.yMax <= rect.yMax;
	}
}
