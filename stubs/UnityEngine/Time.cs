// Stand-in for UnityEngine.Time: a simulated clock advanced by the frame driver, 60 frames a simulated second,
// so runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;

		public static float time => (float)s_Time;
		public static float deltaTime => Engine.FrameTime;
		public static float unscaledDeltaTime => Engine.FrameTime;
		public static float realtimeSinceStartup => (float)s_Time;
		/// <summary>Fixed steps are not simulated apart from frames: the time of the current frame.</summary>
		public static float fixedTime => (float)s_Time;
		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			frameCount++;
			s_Time += 1.0 / 60.0;
		}

		internal static void Reset()
		{
			s_Time = 0;
			frameCount = 0;
		}
	}
}
