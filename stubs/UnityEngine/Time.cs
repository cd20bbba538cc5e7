// Stand-in for UnityEngine.Time: a simulated clock advanced by the frame driver, 60 frames a simulated second,
// so runs are repeatable. deltaTime and time follow timeScale; the unscaled values and realtimeSinceStartup don't.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		static double s_Unscaled;

		public static float time => (float)s_Time;
		public static float deltaTime { get; private set; } = Engine.FrameTime;
		public static float unscaledTime => (float)s_Unscaled;
		public static float unscaledDeltaTime => Engine.FrameTime;
		public static float realtimeSinceStartup => (float)s_Unscaled;
		/// <summary>Fixed steps are not simulated apart from frames: the time of the current frame.</summary>
		public static float fixedTime => (float)s_Time;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			frameCount++;
			deltaTime = Engine.FrameTime * timeScale;
			s_Time += (1.0 / 60.0) * timeScale;
			s_Unscaled += 1.0 / 60.0;
		}

		internal static void Reset()
		{
			s_Time = 0;
			s_Unscaled = 0;
			frameCount = 0;
			timeScale = 1f;
			deltaTime = Engine.FrameTime;
		}
	}
}
