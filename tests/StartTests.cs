/*
 * Boots the host twice on one temporary data folder: the first run starts from nothing and must
 * write a currency save, and the second must load it and report a matching version.
 */
using System;
using System.IO;
using Xunit;

// The start: the host boots the game the way `dotnet run --project host` does.
public class StartTests : IDisposable
{
	/// <summary>
	/// A fresh GUID gives each test instance its own folder.
	/// </summary>
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	[Fact]
	public void BootFromACleanDataFolderAndFromItsSaveBothStart()
	{
		string first = HostProcess.Run(m_DataFolder, "wait 1", "quit");
		Assert.Contains("[host] game started", first);
		Assert.DoesNotContain("[Exception]", first);
		Assert.True(File.Exists(Path.Combine(m_DataFolder, "SaveGames", "Player", "Currency.json")));

		// Reuses the same folder, so this boot reads the first run's save.
		string second = HostProcess.Run(m_DataFolder, "wait 1", "quit");
		Assert.Contains("[host] game started", second);
		Assert.Contains("Save data version matches", second);
		Assert.DoesNotContain("[Exception]", second);
	}
}
