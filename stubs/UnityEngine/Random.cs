// Stand-in for UnityEngine.Random (the engine's random numbers), backed by System.Random with a fixed start seed so
// runs repeat.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_Rng = new System.Random(0);

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value => (float)(s_Rng.Next(0x1000001) / 16777216.0);

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		/// <summary>An int in [min, max): max is excluded, and min is returned when max equals min.
		/// When max is below min, the result lies in (max, min].</summary>
		public static int Range(int min, int max)
		{
			if (max > min)
				return (int)(min + s_Rng.NextInt64((long)max - min));
			if (max < min)
				return (int)(min - s_Rng.NextInt64((long)min - max));
			return min;
		}

		/// <summary>A point inside or on the circle of radius 1.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(value);
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
	}
}
