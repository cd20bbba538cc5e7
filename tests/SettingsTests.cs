/*
 * Tests the sound toggle in the settings popup, the add-gold and level-up cheats with their saved
 * state, and local notifications scheduled on pause and cancelled on resume. The constructor does
 * not create a PlayerDataManager or GameConfig; tests that need the loaded game call LoadGame.
 * Each test has its own data folder, and Dispose deletes saves, resets the engine and removes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary> Settings popup, cheat menu and local notifications. </summary>
[Collection("Persister")]
public class SettingsTests : IDisposable
{
	readonly string m_DataFolder;

	public SettingsTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		ProgressionModel.StaticClean();
		Currency.StaticClean();
		SoundManager.StaticClean();
		Inventory.StaticClean();
		Inventory.StaticInit();
		// GuestRoom is cleaned and set up again here, and set up once more in Dispose.
		GuestRoom.StaticClean();
		GuestRoom.StaticInit();
	}

	public void Dispose()
	{
		GuestRoom.StaticInit();
		Persister.DeleteSaves();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	static void LoadGame()
	{
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		new GameObject("GameConfig").AddComponent<GameConfig>().Initialise();
	}

	static SettingsToggle SoundToggle()
	{
		var toggle = (SettingsToggle)Engine.PlainView(typeof(SettingsToggle), "SoundToggle");
		// The type is set before the first engine step in the tests that use the toggle.
		toggle.type = SettingsToggle.ToggleType.SOUND;
		return toggle;
	}

	[Fact]
	public void SoundToggleIsKeptAndShownOffWhenTheSettingsOpenAgain()
	{
		var toggle = SoundToggle();
		Engine.Step();
		// On then off gives a real change to off, whatever the toggle started as.
		toggle.toggle.isOn = true;
		toggle.toggle.isOn = false;
		Assert.True(toggle.offState.activeSelf);
		Assert.True(SoundManager.Instance.soundMuted);

		// A new session reads the preference back from the data folder.
		Engine.Reset();
		var popup = (SettingsPopup)Engine.PlainView(typeof(SettingsPopup), "SettingsPopup");
		var shown = SoundToggle();
		shown.transform.SetParent(popup.transform, false);
		// The toggle is set on first, so only onShow reading the stored setting can turn it off.
		shown.toggle.isOn = true;
		popup.onShow();

		Assert.False(shown.toggle.isOn);
		Assert.True(shown.offState.activeSelf);
		Assert.False(shown.onState.activeSelf);
	}

	[Fact]
	public void AddGoldAndLevelUpCheatsChangeTheStateAndSaveIt()
	{
		LoadGame();
		Engine.PlainView(typeof(PresentationQueue), "PresentationQueue");
		// The popup root's own image darkens the background.
		Engine.PlainView(typeof(PopUpController), "PopUpController").gameObject.AddComponent<UnityEngine.UI.Image>();
		Engine.PlainView(typeof(HotelTouchManager), "HotelTouchManager");
		// The level-up popup's reward slot as its prefab holds it: an icon with tooltip triggers, and a label.
		var slot = Resources.Load<GameObject>("LevelUpResourceSlot");
		var icon = new GameObject("Icon");
		icon.transform.SetParent(slot.transform);
		icon.AddComponent<UnityEngine.UI.Image>();
		icon.AddComponent<ProductTooltipTrigger>();
		new GameObject("Text").AddComponent<TMPro.TMP_Text>().transform.SetParent(slot.transform);
		Engine.Step();
		Engine.PlainView(typeof(CurrencyPanel), "CurrencyPanel");
		var cheats = (CheatsManager)Engine.PlainView(typeof(CheatsManager), "CheatsManager");

		cheats.AddGold(500);
		// One level from level 1 gives level 2, whose soft reward is added on top of the 500
		// coins.
		cheats.LevelUp(1);

		int coins = Currency.Instance.SoftCurrency1;
		Assert.Equal(2, ProgressionModel.Instance.currentLevel);
		Assert.Equal(500 + PlayerLevelStaticData.Get(2).rewardSoft1Currency, coins);

		// The save is flushed before both models are cleaned, so the loads below read from disk.
		Persister.Flush();
		Currency.StaticClean();
		ProgressionModel.StaticClean();
		Currency.Load();
		ProgressionModel.Load();
		Assert.Equal(coins, Currency.Instance.SoftCurrency1);
		Assert.Equal(2, ProgressionModel.Instance.currentLevel);
	}

	[Fact]
	public void PausingSchedulesTheRemindersAndResumingCancelsThem()
	{
		new GameObject("GameLoop").AddComponent<GameLoop>();
		LoadGame();
		var guest = GuestStaticData.GetAll().First();
		// Guest 1 checked in with 600 and 50; the leaving reminder below is checked against this
		// stay.
		GuestRoom.CheckInGuestSkipReservation(guest.guestId, 1, 1, 1, 600, 50);
		string log = Path.Combine(Application.persistentDataPath, "notifications.log");
		// File.Delete does not throw when the file is missing; removing it leaves only entries
		// from this pause in the log.
		File.Delete(log);

		Engine.Pause(true);

		// Each log line is a JSON object with a method name and an args array.
		var scheduled = File.ReadAllLines(log).Select(JObject.Parse).ToList();
		Assert.All(scheduled, x => Assert.Equal("SetNotification", (string)x["method"]));
		var leaving = scheduled.Single(x => ((string)x["args"][3]).Contains(TextManager.Instance.GetText(guest.guestNameKey)));
		// The allowed range of 590000 to 600000 covers the time that passes between check-in and
		// pause.
		Assert.InRange((long)leaving["args"][1], 590000L, 600000L);
		var waiting = scheduled.Where(x => (string)x["args"][2] == "Guests Are Waiting").Select(x => (long)x["args"][1]).ToList();
		Assert.Equal(2, waiting.Count);
		// Three in all: the guest's leaving reminder and the two waiting reminders.
		Assert.Equal(3, scheduled.Count);

		Engine.Pause(false);

		// Resuming appends one more entry, so the last line is the cancel call.
		Assert.Equal("CancelAllNotifications", (string)JObject.Parse(File.ReadAllLines(log).Last())["method"]);
	}
}
