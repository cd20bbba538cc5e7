using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Guest jobs through the host's start (J11 telegrams, J12 check-in, J13 checkout, J14 tapping a guest, J48 walks).
// Floor 1 comes from the game's own cheat (CheatsManager.UnlockFloor); the room's unlock and its furniture are
// set in the save the next start loads.
public class JobsGuestTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-guest-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	string SaveFile(string id) => Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json");

	void EditSave(string id, Action<JObject> edit)
	{
		JObject save = JObject.Parse(File.ReadAllText(SaveFile(id)));
		edit(save);
		File.WriteAllText(SaveFile(id), save.ToString());
	}

	[Fact]
	public void TimedTelegramQueuesAGuestWhoseTapOpensItAndWhoLeavesWhenItExpires()
	{
		string first = HostProcess.Run(m_DataFolder, "click CheatsManager UnlockFloor", "click TelegramController BypassPredefinedTelegram", "pause", "quit");
		Assert.Contains("Next telegram in = 60 seconds.", first);

		// The next start catches up on the requests due while away: one guest of floor 1 arrives and queues.
		// A finger tap on the queued guest opens its telegram.
		string second = HostProcess.Run(m_DataFolder, "wait 2", "tap guest_1(Clone)", "click PopUpController DismissPopup", "where telegramButton", "pause", "quit");
		Assert.Contains("[Telegram] Telegram generated = 1", second);
		Assert.Contains("TELEGRAM_ARRIVED", second);
		Assert.Contains("TELEGRAM_OPENED", second);
		// The telegram is put away; the HUD's button stays.
		Assert.Contains("[host] telegramButton at", second);
		Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(SaveFile("Telegram")))["m_Telegrams"][0]["senderId"]);

		// Saved while a room was being chosen (CheckInSender pauses the countdown) with a second left.
		EditSave("Telegram", t =>
		{
			t["m_Telegrams"][0]["expiration"]["m_Paused"] = true;
			t["m_Telegrams"][0]["expiration"]["m_PausedTimeLeft"] = 1;
		});
		string third = HostProcess.Run(m_DataFolder, "wait 2", "pause", "quit");
		Assert.Contains("Telegram expired for sender 1", third);
		Assert.Empty(JObject.Parse(File.ReadAllText(SaveFile("Telegram")))["m_Telegrams"]);

		Assert.DoesNotContain("[Exception]", first + second + third);
	}

	[Fact]
	public void TelegramIsRefusedBelowItsStarRequirementAcceptedIntoARoomMeetingItAndCheckoutPaysTheContract()
	{
		string first = HostProcess.Run(m_DataFolder, "click CheatsManager UnlockFloor", "pause", "quit");
		EditSave("UnlockRoomManager", u => u["proxies"]["GUEST_ROOM1"]["currentState"] = "UNLOCKED");
		EditSave("HotelManager", h => h["proxies"]["1"]["roomLevel"] = 1);

		// Room 1 is bare (0 stars); the first telegram asks for 1 star.
		string refused = HostProcess.Run(m_DataFolder, "click TelegramController GeneratePredefineTelegram", "click telegramButton",
			"click TelegramPopup(Clone) checkInClicked", "pause", "quit");
		Assert.Contains("TELEGRAM_REJECTED", refused);
		Assert.Contains("\"NotMeetingRoomRequirements\"", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));

		// A bed (5 deco points) gives the room its first star.
		EditSave("HotelManager", h => h["proxies"]["1"]["decos"]["proxy"]["1"] = new JObject { ["instanceId"] = 1, ["typeId"] = 1, ["roomId"] = 1 });
		string accepted = HostProcess.Run(m_DataFolder, "click telegramButton", "click TelegramPopup(Clone) checkInClicked", "wait 10",
			"click Hotel ForceGuestCheckOut 1", "click RoomServiceStatusUI(Clone) onCheckoutStatusClicked",
			"click ThankYouNotePopup(Clone) onCheckOutClicked", "wait 1.5", "where guest_1(Clone)", "pause", "quit");
		Assert.Contains("GUEST_CHECKEDIN", accepted);
		Assert.Contains("GUEST_ENTERS_ROOM", accepted);
		Assert.Contains("GUEST_CHECKOUT_COMPLETED", accepted);
		// The checkout clip's last frame removes the guest.
		Assert.Contains("[host] no active object named guest_1(Clone)", accepted);
		Assert.Contains("\"GuestRoomContractReward\"", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));
		Assert.Equal(500 + 50, (int)JObject.Parse(File.ReadAllText(SaveFile("Currency")))["m_SoftCurrency1"]);
		Assert.Empty(JObject.Parse(File.ReadAllText(SaveFile("GuestRoom")))["guestRooms"]);

		Assert.DoesNotContain("[Exception]", first + refused + accepted);
	}
}
