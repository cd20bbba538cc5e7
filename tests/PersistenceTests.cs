/*
 * Calls Persister, PlayerDataManager, DecoInventory, PersistentTimer and CSVReader in-process,
 * with no host. Each test gets a fresh temp folder through GAME_DATA and a freshly initialized
 * Persister, and Dispose deletes the saves, resets Engine and removes the folder. The shared
 * "Persister" collection makes xUnit run these tests one at a time alongside ProductionTests,
 * because both change the same static Persister and environment variable.
 */
using System;
using System.IO;
using TimeExtensions;
using UnityEngine;
using Xunit;

[Collection("Persister")]
public class PersistenceTests : IDisposable
{
	readonly string m_DataFolder;

	public PersistenceTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "persist-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
	}

	public void Dispose()
	{
		// allowFlush is static, so it is turned back on before deleting, whatever the test left it
		// as.
		Persister.allowFlush = true;
		Persister.DeleteSaves();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	[Fact]
	public void DecoInventorySavedThroughPersisterLoadsIntoAFreshInstance()
	{
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		DecoInventory.StaticInit();
		DecoInventory.Instance.AddDeco(7, 3);
		DecoInventory.Instance.UseDeco(7);
		DecoInventory.Instance.UnlockGuestDeco(4);

		// With flushing off, Flush writes nothing and does not even create the data folder.
		Persister.allowFlush = false;
		Persister.Flush();
		Assert.False(Directory.Exists(Persister.GetDataPath()));

		Persister.allowFlush = true;
		Persister.Flush();
		// StaticInit gives a fresh instance, so the counts checked next come only from Load: 3
		// added and 1 used leave a total of 3 and 2 in the inventory.
		DecoInventory.StaticInit();
		DecoInventory.Load();

		Assert.Equal(3, DecoInventory.Instance.GetTotalCount(7));
		Assert.Equal(2, DecoInventory.Instance.GetInventoryCount(7));
		Assert.True(DecoInventory.Instance.HasUnlockedGuestDeco(4));
	}

	[Fact]
	public void DeletingPlayerSavesWorksEvenWhileFlushingWasOff()
	{
		Persister.Save(SaveGameMetaData.META_FILENAME, new SaveGameMetaData("1"));
		Persister.Flush();
		var manager = new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		Assert.False(manager.IsNewPlayer());

		// Deletion must clear the saves even with flushing off, so the player is new again and the
		// meta file loads with no version.
		Persister.allowFlush = false;
		manager.DeletePlayerSaveData();

		Assert.True(manager.IsNewPlayer());
		var meta = new SaveGameMetaData();
		Persister.Load(SaveGameMetaData.META_FILENAME, meta);
		Assert.Null(meta.version);
	}

	[Fact]
	public void CompletedTimerFiresOnceThroughTimerManager()
	{
		int fired = 0;
		var timer = new PersistentTimer();
		timer.SetOnComplete(t => ++fired);
		timer.BeginCountdown(0f);

		// Two updates on a zero-length countdown still fire the callback only once.
		TimerManager.Instance.Update();
		TimerManager.Instance.Update();

		Assert.Equal(1, fired);
		Assert.True(timer.isCompleted);
		Assert.Equal(0f, timer.timeLeft);
	}

	[Fact]
	public void SavedRunningTimerReportsTimeLeftFromItsCompletionTime()
	{
		var room = new UnlockRoomManagerData();
		var timer = new PersistentTimer();
		timer.BeginCountdown(120f);
		// Only the completion time is saved, and the time left is worked out from it on load: a
		// 120 s countdown reads between 118 and 120 s, and one that ended 5 s ago reads 0 rather
		// than a negative value.
		room.completionTime = timer.completionTimeIfRunning;
		Persister.Save("UnlockRoomTest", room);

		var loaded = new UnlockRoomManagerData();
		Persister.Load("UnlockRoomTest", loaded);

		float left = PersistentTimer.GetTimeLeft(loaded.completionTime);
		Assert.InRange(left, 118f, 120f);
		Assert.Equal(0f, PersistentTimer.GetTimeLeft(DateTime.UtcNow.ToUnixTime() - 5));
	}

	[Fact]
	public void PausedTimerKeepsItsTimeLeftAcrossASave()
	{
		var telegram = new Telegram();
		telegram.expiration = new PersistentTimer();
		telegram.expiration.BeginCountdown(600f);
		// The save keeps the frozen time left as it is, so the loaded timer is paused and not
		// running, and its telegram is not expired.
		telegram.expiration.Paused = true;
		float frozen = telegram.expiration.timeLeft;
		Persister.Save("TelegramTest", telegram);

		var loaded = new Telegram();
		Persister.Load("TelegramTest", loaded);

		Assert.True(loaded.expiration.Paused);
		Assert.False(loaded.expiration.isRunning);
		Assert.Equal(frozen, loaded.expiration.timeLeft);
		Assert.False(loaded.IsExpired());
	}

	[Fact]
	public void CsvReaderTypesCellsAsTheTablesNeed()
	{
		// The file goes under Resources/CSV beside the test binaries, where both readers find it.
		// The blank row is dropped, so the keys are 1 and 3. Cells become int, float or string by
		// their content, the quoted "a, b" stays one cell, braces stay text, an empty cell falls
		// back to GetAs's default, and ReadRows keeps file order.
		string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "CSV");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "persist_test_table.csv"),
			"id,tier,text_key,mesh_order,note\r\n" +
			"3,3.5,product_wheat,{1;2;3},\"a, b\"\r\n" +
			",,,,\r\n" +
			"1,2,product_eggs,{4},\r\n");

		var table = CSVReader.Read("CSV/persist_test_table");
		var rows = CSVReader.ReadRows("persist_test_table");

		Assert.Equal(new[] { 1, 3 }, new System.Collections.Generic.SortedSet<int>(table.Keys));
		Assert.IsType<int>(table[3]["id"]);
		Assert.Equal(3.5f, table[3]["tier"]);
		Assert.Equal(2, (int)table[1]["tier"]);
		Assert.Equal("product_wheat", table[3]["text_key"]);
		Assert.Equal("{1;2;3}", table[3]["mesh_order"]);
		Assert.Equal("a, b", table[3]["note"]);
		Assert.Equal(0, table[1].GetAs("note", 0));
		Assert.Equal(new object[] { 3, 1 }, new[] { rows[0]["id"], rows[1]["id"] });
	}
}
