// Stand-in for UberLogger's UberDebug (global namespace): the static logging calls the game makes, each
// printing one line through UberLogger.Logger.
using UberLogger;

public static class UberDebug
{
	public static void Log(string message, params object[] par)
	{
		Logger.Log(null, null, LogSeverity.Message, message, par);
	}

	public static void LogChannel(string channel, string message, params object[] par)
	{
		Logger.Log(channel, null, LogSeverity.Message, message, par);
	}

	public static void LogWarning(object message, params object[] par)
	{
		Logger.Log(null, null, LogSeverity.Warning, message, par);
	}

	public static void LogWarningChannel(string channel, string message, params object[] par)
	{
		Logger.Log(channel, null, LogSeverity.Warning, message, par);
	}

	public static void LogErrorChannel(string channel, string message, params object[] par)
	{
		Logger.Log(channel, null, LogSeverity.Error, message, par);
	}
}
