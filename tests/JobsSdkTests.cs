/*
 * Runs the game host in a folder of its own and checks what it prints and the notification and
 * analytics logs it leaves, first across a pause and a resume that reloads the game, then on a
 * start that finds a crash report from an earlier run. Dispose removes the folder and everything
 * the runs wrote.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// SDK jobs through the host's start (J42 connect, J43 analytics, J44 crash report, J47 notifications).
public class JobsSdkTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-sdk-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	[Fact]
	public void PauseSchedulesTrackedRemindersAndResumeCancelsThemAndReloadsStillConnected()
	{
		string output = HostProcess.Run(m_DataFolder, "pause", "resume", "wait 1", "quit");

		Assert.Contains("Connected! Connected", output);
		Assert.Contains("[Reloading] KSDK Graph is still connected.", output);
		// Splitting on the marker gives one more piece than it has matches, so the game started
		// exactly twice: once at launch, once on the reload after resume.
		Assert.Equal(2, output.Split("[host] game started").Length - 1);
		Assert.DoesNotContain("[Exception]", output);
		var calls = File.ReadAllLines(Path.Combine(m_DataFolder, "notifications.log")).Select(JObject.Parse).ToList();
		int firstSet = calls.FindIndex(x => (string)x["method"] == "SetNotification");
		Assert.Equal(2, calls.Count(x => (string)x["method"] == "SetNotification"));
		// Skips the first SetNotification call and the entry after it; a cancellation must still
		// follow, since resume comes after pause.
		Assert.Contains(calls.Skip(firstSet + 2), x => (string)x["method"] == "CancelAllNotifications");
		// The notification event must be the last line analytics received.
		string tracked = File.ReadAllLines(Path.Combine(m_DataFolder, "analytics.log")).Last();
		Assert.StartsWith((int)GameTracker.EventID.Notifications + " [", tracked);
		Assert.Contains("\"Guests Are Waiting\"", tracked);
		Assert.False(tracked.StartsWith((int)GameTracker.EventID.Notifications + " [0,"), "tracked before the graph connected");
	}

	[Fact]
	public void CrashReportLeftByAnEarlierRunStaysWhenTheStartCannotSubmitIt()
	{
		Directory.CreateDirectory(m_DataFolder);
		string report = Path.Combine(m_DataFolder, "CrashReport.json");
		File.WriteAllText(report, "{\"TimeStampUtc\":5,\"InternalMessage\":\"boom\"}");

		string output = HostProcess.Run(m_DataFolder, "wait 1", "quit");

		Assert.Contains("\"InternalMessage\":\"boom\"", output);
		Assert.Contains("[host] game started", output);
		Assert.DoesNotContain("[Exception]", output);
		Assert.True(File.Exists(report));
	}
}
