// Stand-in for UberLogger's UberDebug (global namespace): the static logging calls the game makes, each
// printing one line through UberLogger.Logger.
using UberLogger;

public static class UberDebug
{
	public static void Log(string message)
	{
		Logger.Log(null, null, LogSeverity.Message, message);
	}

	public static void LogChannel(string channel, string message)
	{
		Logger.Log(channel, null, LogSeverity.Message, message);
	}

	public static void LogWarning(object message)
	{
		Logger.Log(null, null, LogSeverity.Warning, message);
	}

	public static void LogWarningChannel(string channel, string message)
	{
		Logger.Log(channel, null, LogSeverity.Warning, message);
	}

	public static void LogErrorChannel(string channel, string message)
	{
		Logger.Log(channel, null, LogSeverity.Error, message);
	}
}
