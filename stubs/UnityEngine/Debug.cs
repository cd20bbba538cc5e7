// Stand-in for UnityEngine.Debug and LogType: each message is one line on stdout, "[Log] ...", "[Warning] ...",
// "[Error] ...", "[Exception] Type: message (at innermost frame)", and is raised through
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's LogType also has Assert, so Warning, Log and Exception have other numeric values
	/// there.
	/// </summary>
	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, "Log", message);

		public static void LogWarning(object message) => Write(LogType.Warning, "Warning", message);

		public static void LogWarningFormat(string format, params object[] args) =>
			Write(LogType.Warning, "Warning", string.Format(format, args));

		public static void LogError(object message) => Write(LogType.Error, "Error", message);

		public static void LogException(Exception exception)
		{
			string where = exception.StackTrace?.Split('\n')[0].Trim();
			string text = exception.GetType().Name + ": " + exception.Message;
			Console.WriteLine("[Exception] " + OneLine(text) + (string.IsNullOrEmpty(where) ? "" : " (" + where + ")"));
			Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(LogType type, string label, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine("[" + label + "] " + OneLine(text));
			Application.RaiseLog(text, "", type);
		}

		static string OneLine(string s) => s.Replace("\r\n", " | ").Replace('\n', ' ').Replace('\r', ' ');
	}
}
