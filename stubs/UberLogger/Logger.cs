// Stand-in for UberLogger (namespace UberLogger): Logger, the logger every UberDebug call goes through, and
// LogSeverity. Each message is one line on stdout with its level and channel: "[Warning][Channel] msg".
using System;

namespace UberLogger
{
	public enum LogSeverity
	{
		Message,
		Warning,
		Error
	}

	public static class Logger
	{
		public static void Log(string channel, UnityEngine.Object source, LogSeverity severity, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string level = severity == LogSeverity.Message ? "Log" : severity.ToString();
			string prefix = string.IsNullOrEmpty(channel) ? "[" + level + "] " : "[" + level + "][" + channel + "] ";
			Console.WriteLine(prefix + text);
		}
	}
}
