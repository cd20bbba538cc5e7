using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Tutorial, hint and cut scene jobs through the host's start: J36 the tutorial scene the tutorials table names,
// J37 a hint from its button (hint 2, and hint 1 followed through its order), J38 a cut scene from the cheats panel.
public class JobsTutorialTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-tutorial-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	JObject HintSave() => JObject.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", "HintSystem.json")));

	[Fact]
	public void TutorialSceneRunsItsStepUntilTheExpandPopupThenTheHintAndTheCutSceneRunThrough()
	{
		// J36: at level 1 the scene's first step (a game action) starts the step that waits for the expand popup,
		// whose showing ends the sequence and records the scene as done.
		string first = HostProcess.Run(m_DataFolder, "wait 2", "tap ExpandIcon", "click PopUpController DismissPopup", "wait 1.5",
			// J37: the hint that fired once the tutorial was over, fired again after a resume reloads the scenes: its
			// dialogue, then the event it waits for.
			"pause", "resume", "wait 2", "click hintButton", "wait 1", "click DialogueActorLeft(Clone) advanceDialogue", "click buildMillsButton",
			// J38: cut scene 1 (the cheats panel's id field holds 1): two lines on the left, one on the right.
			"click CheatsTrigger", "click CheatsManager PlayCutScene CutSceneId", "wait 1",
			"click DialogueActorLeft(Clone) advanceDialogue", "wait 1", "click DialogueActorLeft(Clone) advanceDialogue", "wait 1",
			"click DialogueActorRight(Clone) advanceDialogue", "pause", "quit");
		Assert.Contains("Beginning scene tutorial_1", first);
		Assert.Contains("WaitExpandPopupShown*: Listening for EXPAND_HOTEL_POPUP_SHOWN", first);
		Assert.Equal("true", (string)HintSave()["facts"]["tutorial_1"]);

		Assert.Contains("Hint 2 completed!", first);
		Assert.Equal(1, (int)HintSave()["numberFacts"]["hint2_triggered_times"]);

		Assert.Contains("Cut Scene 1 completed!", first);
		string analytics = File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log"));
		Assert.Contains("\"TutorialText\",1,201,\"101\",\"Welcome. Your room is ready.\"", analytics);
		Assert.DoesNotContain("[Exception]", first);

		// The next start skips the scene that is done.
		string second = HostProcess.Run(m_DataFolder, "wait 2", "click CheatsManager UnlockFloor", "pause", "quit");
		Assert.DoesNotContain("Beginning scene", second);
		Assert.DoesNotContain("[Exception]", second);

		// J37, hint 1: with room 1 bought and furnished and the first order's two wheat held, the checked-in guest's
		// order fires the hint, which ends when the order is shown; the delivery and its reward go on after it.
		string folder = Path.Combine(m_DataFolder, "SaveGames", "Player");
		JObject rooms = JObject.Parse(File.ReadAllText(Path.Combine(folder, "UnlockRoomManager.json")));
		rooms["proxies"]["GUEST_ROOM1"]["currentState"] = "UNLOCKED";
		File.WriteAllText(Path.Combine(folder, "UnlockRoomManager.json"), rooms.ToString());
		JObject hotel = JObject.Parse(File.ReadAllText(Path.Combine(folder, "HotelManager.json")));
		hotel["proxies"]["1"]["roomLevel"] = 1;
		hotel["proxies"]["1"]["decos"]["proxy"]["1"] = new JObject { ["instanceId"] = 1, ["typeId"] = 1, ["roomId"] = 1 };
		File.WriteAllText(Path.Combine(folder, "HotelManager.json"), hotel.ToString());
		File.WriteAllText(Path.Combine(folder, "Inventory.json"), "{ \"inventoryItems\": { \"1\": 2 } }");
		string third = HostProcess.Run(m_DataFolder, "wait 2", "click TelegramController GeneratePredefineTelegram", "click telegramButton",
			"click TelegramPopup(Clone) checkInClicked", "wait 3", "click hintButton", "wait 1", "click DialogueActorLeft(Clone) advanceDialogue",
			"click RoomServiceStatusUI(Clone) onOrderStatusClicked", "wait 1", "click RoomServiceOverlay onDeliveryClicked", "wait 8",
			"click RoomServiceStatusUI(Clone) onRewardStatusClicked", "wait 1", "pause", "quit");
		Assert.Contains("Hint 1 completed!", third);
		Assert.Contains("Clear hint!", third);
		Assert.Contains("ORDERED_FILLED", third);
		Assert.Equal(1, (int)HintSave()["numberFacts"]["hint1_triggered_times"]);
		Assert.DoesNotContain("[Exception]", third);
		Assert.DoesNotContain("[host] no ", third);
	}
}
