// The start: `dotnet run --project host [-- --seconds N]`. Boots the game, then plays the commands read from stdin,
// one a line (see Game.Run); with no commands it runs until N simulated seconds have passed (default 10).
// Exit code 0 once the game has started, 1 if it never did.
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
	static class Program
	{
		static int Main(string[] args)
		{
			float seconds = 10f;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--seconds" && i + 1 < args.Length)
					seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
				else
				{
					Console.Error.WriteLine("usage: Host [--seconds N]   (commands on stdin: click NAME [METHOD [ARG...]], hold NAME SECONDS, tap NAME, pinch NAME SCALE, drag NAME NAME, where NAME, wait SECONDS, pause, resume, quit)");
					return 2;
				}
			}

			bool started = Game.Boot();
			if (!Console.IsInputRedirected)
				Console.WriteLine("[host] commands: click NAME [METHOD [ARG...]], hold NAME SECONDS, tap NAME, pinch NAME SCALE, drag NAME NAME, where NAME, wait SECONDS, pause, resume, quit");
			string line = Engine.HasQuit ? null : Console.ReadLine();
			if (line == null)
				RunFor(seconds);
			for (; line != null && Game.Run(line); line = Console.ReadLine())
			{
			}

			if (!Engine.HasQuit)
				Engine.Quit();
			return started ? 0 : 1;
		}

		static void RunFor(float seconds)
		{
			Game.Wait(seconds - Time.realtimeSinceStartup);
		}
	}
}
