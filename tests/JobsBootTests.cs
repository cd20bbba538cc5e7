/*
 * Boots the game in a separate host process through HostProcess.Run, feeding it scripted commands.
 * The tests then check its stdout and the JSON save, prefs and mail files written under this
 * instance's temporary GAME_DATA folder. Runs that share the folder also share its saves, so each
 * later run starts from what the earlier one saved. Dispose deletes the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// Boot, save, NPC visit, settings, cheats and debug jobs through the host's start (J1 reload on resume, J3 autosave
// and save on pause, J4 NPC visit, J39 settings toggles, J40 cheat panel, J41 save data by mail).
public class JobsBootTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-boot-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	/// <summary>
	/// This reads SaveGames/Player/&lt;name&gt;.json and throws if that save was never written.
	/// </summary>
	JObject Save(string name) => JObject.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", name + ".json")));

	[Fact]
	public void AutosaveAndPauseSaveTheGoldAndResumeRebuildsTheGameFromTheSaveWithoutReadingTheTablesAgain()
	{
		string first = HostProcess.Run(m_DataFolder, "click CheatsManager AddGold 100", "wait 5.5", "quit");
		Assert.DoesNotContain("[Exception]", first);
		// The starting gold is worked back from the saved total: a saved 600 minus the 100 added
		// gives 500.
		int start = (int)Save("Currency")["m_SoftCurrency1"] - 100;

		string second = HostProcess.Run(m_DataFolder, "click CheatsManager AddGold 23", "pause", "resume", "wait 1.5", "quit");
		// 100 gold from the first run plus 23 from the second is added to that start.
		Assert.Equal(start + 123, (int)Save("Currency")["m_SoftCurrency1"]);
		// Splitting on a phrase yields one more piece than it has occurrences, so two pieces minus
		// one counts each start: the boot and the resume after pause.
		Assert.Equal(2, second.Split("[host] game started").Length - 1);
		Assert.Equal(2, second.Split("Save data version matches").Length - 1);
		Assert.DoesNotContain("Invalid level id", second);
		Assert.DoesNotContain("[Exception]", second);
	}

	[Fact]
	public void NpcVisitLoadsTheTemplateHotelWithoutSavingItAndReturnsHome()
	{
		string output = HostProcess.Run(m_DataFolder, "wait 2", "click GameLoop VisitNPC true", "wait 2.5", "click GameLoop SaveGame",
			"click GameLoop VisitSelf true", "wait 3", "where Room1", "click CheatsManager LoadNpcHotel", "wait 1.5", "quit");

		Assert.Contains("FTUE dispatch event = VISITED_NPC", output);
		// The SaveGame click made during the NPC visit is refused.
		Assert.Contains("Do not Save when Player is not the data owner.", output);
		Assert.Contains("FTUE dispatch event = VISITED_PLAYER", output);
		// A new save comes home to its own hotel, without the NPC's floors.
		Assert.Contains("no active object named Room1", output);
		Assert.DoesNotContain("Trying to get room for ID which does not exist", output);
		// An UNLOCKABLE room in the saved unlock states would mean the NPC's floors had been
		// saved.
		Assert.DoesNotContain("\"UNLOCKABLE\"", File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", "UnlockRoomManager.json")));
		// Home again, and rebuilt once more by the cheat's scene reload.
		Assert.Equal(3, output.Split("HotelManager.Initialize()").Length - 1);
		Assert.DoesNotContain(Directory.GetFiles(Path.Combine(m_DataFolder, "SaveGames", "Player")), f => File.ReadAllText(f).Contains("Hilltop Inn"));
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void SettingsTogglesCheatPanelControlsAndSaveDataMailEndInPrefsSavesAndTheMail()
	{
		string output = HostProcess.Run(m_DataFolder, "wait 2", "click settingsButton", "click MusicToggle", "click SettingsPopup(Clone) onCloseClicked",
			"click CheatsTrigger", "click audioToggle", "click itemIDInputField set_text 1", "click itemAmountInputField set_text 4",
			"click CheatsManager AddProduct", "click CheatsManager ToggleShowTelegramTimer", "wait 1", "pause",
			"click CheatsManager SendSaveDataToDevEmail", "quit");

		Assert.DoesNotContain("[Exception]", output);
		var prefs = JObject.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "playerprefs.json")));
		// One click turns music off (0), and the sound key is never written.
		Assert.Equal(0, (int)prefs["MusicToggle"]);
		Assert.Null(prefs["SoundToggle"]);
		Assert.True((bool)Save("CheatsManager")["isAudioToggled"]);
		// This takes the first property named "1" anywhere in the inventory save, which is item 1
		// with its amount of 4.
		Assert.Equal(4, (int)Save("Inventory").Descendants().OfType<JProperty>().First(p => p.Name == "1").Value);
		Assert.Contains("Attachment: PlayerData.zip", File.ReadAllText(Path.Combine(m_DataFolder, "sent_mail.txt")));
		using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(m_DataFolder, "SaveGames", "PlayerData.zip")))
		{
			Assert.Contains(zip.Entries, e => e.Name == "CheatsManager.json");
		}
	}
}
