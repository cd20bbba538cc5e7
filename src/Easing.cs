/// <summary> Easing curves over t in [0, 1]. </summary>
public static class Easing
{
	public static class Quadratic
	{
		public static float In(float t)
		{
			return t * t;
		}

		public static float Out(float t)
		{
			return t * (2f - t);
		}

		/// <summary> Eases out over the first half and in over the second. </summary>
		public static float OutIn(float t)
		{
			if (t < 0.5f)
			{
				return Out(t * 2f) * 0.5f;
			}
			return In(t * 2f - 1f) * 0.5f + 0.5f;
		}
	}
}
