using System;
using System.Diagnostics;
using System.IO;

// Starts the game through the host in a process of its own, as `dotnet run --project host` does. The game's
// GameLoop scans every loaded assembly for [StaticClean]/[StaticInit], and the test platform's own assemblies
// can't be scanned, so the game can't boot inside the test process.
public static class HostProcess
{
	/// <summary> Boots the game with GAME_DATA = dataFolder, plays the commands (one a line), returns its stdout. </summary>
	public static string Run(string dataFolder, params string[] commands)
	{
		var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.Environment["GAME_DATA"] = dataFolder;
		using (Process process = Process.Start(info))
		{
			var output = process.StandardOutput.ReadToEndAsync();
			foreach (string command in commands)
			{
				process.StandardInput.WriteLine(command);
			}
			process.StandardInput.Close();
			if (!process.WaitForExit(120000))
			{
				process.Kill();
			}
			return output.Result;
		}
	}
}
