// Stand-in for UnityEngine.Application: a desktop player (not the editor). persistentDataPath is $GAME_DATA, else
// ./gamedata (absolute, created on demand); Quit runs Engine.Quit; every Debug log line is raised through
// logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Fixed or environment-read application values, plus fan-out of log lines to
	/// logMessageReceived handlers.
	/// </summary>
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA");
				path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "gamedata" : path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string bundleIdentifier => "local.hotelgame";
		public static string unityVersion => "5.5.0f3";
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Unity opens the URL in a browser; this stub only logs it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		public static void Quit() => Engine.Quit();

		[ThreadStatic] static bool s_InLogCallback;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (logMessageReceived == null || s_InLogCallback)
				return;
			s_InLogCallback = true;
			try
			{
				foreach (LogCallback handler in logMessageReceived.GetInvocationList())
				{
					try
					{
						handler(condition, stackTrace, type);
					}
					catch (Exception e)
					{
						Console.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message + " (in a logMessageReceived handler)");
					}
				}
			}
			finally
			{
				s_InLogCallback = false;
			}
		}

		internal static void Reset() => logMessageReceived = null;
	}
}
