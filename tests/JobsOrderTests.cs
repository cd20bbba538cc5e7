using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Order jobs through the host's start (J15 an order for a checked-in guest, J16 the bellhop's delivery, J17 the
// reward, bonus bar and mystery box, J18 refresh and recovery, J19 gems for missing items, J30 the level-up a reward
// brings). Floor 1 comes from the game's own cheat; room 1's unlock, its bed and the inventory are set in the save
// the next start loads, and the tutorial's telegram checks the guest in.
public class JobsOrderTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-order-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	string SaveFile(string id) => Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json");

	JObject Save(string id) => JObject.Parse(File.ReadAllText(SaveFile(id)));

	void EditSave(string id, Action<JObject> edit)
	{
		JObject save = Save(id);
		edit(save);
		File.WriteAllText(SaveFile(id), save.ToString());
	}

	string Analytics => File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log"));

	/// <summary>Floor 1 built, room 1 unlocked with a bed (its first star), the inventory given.</summary>
	string Prepare(int playerLevel, int ordersServedSinceBonus, string inventory)
	{
		string output = HostProcess.Run(m_DataFolder, "click CheatsManager UnlockFloor", "pause", "quit");
		EditSave("UnlockRoomManager", u => u["proxies"]["GUEST_ROOM1"]["currentState"] = "UNLOCKED");
		EditSave("HotelManager", h =>
		{
			h["proxies"]["1"]["roomLevel"] = 1;
			h["proxies"]["1"]["decos"]["proxy"]["1"] = new JObject { ["instanceId"] = 1, ["typeId"] = 1, ["roomId"] = 1 };
		});
		EditSave("ProgressionModel", p => p["m_CurrentLevel"] = playerLevel);
		EditSave("GuestData", g => g["guestData"]["1"]["orderServedSinceLastBonus"] = ordersServedSinceBonus);
		File.WriteAllText(SaveFile("Inventory"), "{ \"inventoryItems\": " + inventory + " }");
		return output;
	}

	[Fact]
	public void GuestsOrderIsRefreshedAndRecoveredForGemsThenDeliveredAndItsRewardFillsTheBonusBarToAMysteryBox()
	{
		// Bread and eggs: the second tutorial order's items.
		string first = Prepare(1, 2, "{ \"3\": 1, \"2\": 1 }");
		// 10 XP short of level 2: the reward's XP levels the player up.
		EditSave("ProgressionModel", p => p["m_Xp"] = 10);
		string output = HostProcess.Run(m_DataFolder, "click TelegramController GeneratePredefineTelegram", "click telegramButton",
			"click TelegramPopup(Clone) checkInClicked", "wait 1",
			"click RoomServiceStatusUI(Clone) onOrderStatusClicked", "wait 1", "click RoomServiceOverlay onDeliveryClicked",
			"click RoomServiceOverlay RefreshOrder", "click DeleteRefreshPopup(Clone) onConfirm", "wait 1",
			"click RoomServiceStatusUI(Clone) onOrderStatusClicked", "wait 1", "click RoomServiceOverlay onRecoveryClicked",
			"click RoomServiceOverlay onDeliveryClicked", "wait 8",
			"click RoomServiceStatusUI(Clone) onRewardStatusClicked", "wait 3", "click MysteryBox", "wait 1",
			"click LevelUpPopup(Clone) DismissPopup", "wait 1", "pause", "quit");

		// J15: the check-in gives the guest the first tutorial order.
		Assert.Contains("[Orders] Using predefined order", output);
		Assert.Contains("\n37050 ", Analytics); // OrderCreate
		// J16 before the tutorial's end: its wheat is missing, so the delivery fails with a notice.
		Assert.Contains("\n37053 ", Analytics); // OrderCompleteFail
		// J18: refreshed, it is replaced by the next tutorial order, whose recovery countdown
		// (order_refresh_time) is completed for gems.
		Assert.Contains("\n37054 ", Analytics); // OrderRefresh
		Assert.Contains("\"OrderRecoverySpeedup\"", Analytics);
		// J16: the items leave the inventory; the order counts as delivered halfway through the bellhop's trip.
		Assert.Contains("ROOMSERVICE_STARTED", output);
		Assert.Contains("ROOMSERVICE_DELIVERED", output);
		Assert.Equal(0, (int)Save("Inventory")["inventoryItems"]["3"]);
		Assert.Contains("\n37051 ", Analytics); // OrderComplete
		// J17: its coins and XP, a new order for the slot, and the third order served opens the bonus box (gems).
		Assert.Contains("ORDERED_FILLED", output);
		Assert.Equal(20, (int)Save("ProgressionModel")["m_Xp"]);
		// J30: level 2's coins are credited at once; its popup waits in the presentation queue behind the bonus
		// bar's sequence (the mystery box) and closes (the host's "no" line would say it was never shown).
		Assert.Equal(2, (int)Save("ProgressionModel")["m_CurrentLevel"]);
		Assert.Equal(500 + 25 + 100, (int)Save("Currency")["m_SoftCurrency1"]);
		JToken slot = Save("OrderManagerModel")["orderSlots"]["0"];
		Assert.Equal(3, (int)slot["order"]["uniqueId"]);
		Assert.False((bool)slot["isDelivered"]);
		Assert.Equal(0, (int)Save("GuestData")["guestData"]["1"]["orderServedSinceLastBonus"]);
		Assert.True((int)Save("Currency")["m_PremiumCurrency"] > 50 - 2);
		Assert.Contains("\n37052 ", Analytics); // OrderCollect
		Assert.Contains("\n37069 ", Analytics); // BonusRewardCollect
		Assert.DoesNotContain("[Exception]", first + output);
		Assert.DoesNotContain("[host] no ", output);
	}

	[Fact]
	public void AfterTheTutorialMissingOrderItemsAreOfferedForGemsClosingFailsTheDeliveryConfirmingStartsIt()
	{
		// The level 6 fixed order asks for a cake and two wheat; the cake is missing.
		string first = Prepare(6, 0, "{ \"1\": 2 }");
		string output = HostProcess.Run(m_DataFolder, "click TelegramController GeneratePredefineTelegram", "click telegramButton",
			"click TelegramPopup(Clone) checkInClicked", "wait 1",
			"click RoomServiceStatusUI(Clone) onOrderStatusClicked", "wait 1",
			"click RoomServiceOverlay onDeliveryClicked", "click BuyMissingResourcesPopup(Clone) Close",
			"click RoomServiceOverlay onDeliveryClicked", "click BuyMissingResourcesPopup(Clone) Confirm", "wait 1", "pause", "quit");

		Assert.Contains("\n37053 ", Analytics); // OrderCompleteFail
		Assert.Contains("\"MissingResources_OrderDeliveryStarted\"", Analytics);
		Assert.Contains("ROOMSERVICE_STARTED", output);
		Assert.True((bool)Save("OrderManagerModel")["orderSlots"]["0"]["isDelivered"]);
		Assert.Equal(0, (int)Save("Inventory")["inventoryItems"]["1"]);
		Assert.Equal(50 - 2, (int)Save("Currency")["m_PremiumCurrency"]);
		Assert.DoesNotContain("[Exception]", first + output);
		Assert.DoesNotContain("[host] no ", output);
	}

	[Fact]
	public void AfterTheTutorialMissingCoinsForARoomUnlockAreBoughtWithGems()
	{
		string first = HostProcess.Run(m_DataFolder, "click CheatsManager UnlockFloor", "pause", "quit");
		EditSave("ProgressionModel", p => p["m_CurrentLevel"] = 6);
		EditSave("Currency", c => c["m_SoftCurrency1"] = 40);
		// Room 1 costs 100 coins: the 60 missing cost a gem (shop_sc1_to_pc).
		string output = HostProcess.Run(m_DataFolder, "wait 2", "tap Room1", "wait 1", "click UnlockGuestRoomByCashPopup(Clone) CallDelegate",
			"click BuyMissingResourcesPopup(Clone) Confirm", "wait 1", "pause", "quit");

		Assert.Contains("ROOM_UNLOCK_STARTED", output);
		Assert.Contains("\"MissingResources_GuestRoomUnlocked\"", Analytics);
		Assert.Equal(0, (int)Save("Currency")["m_SoftCurrency1"]);
		Assert.Equal(50 - 1, (int)Save("Currency")["m_PremiumCurrency"]);
		Assert.Equal("UNLOCKED", (string)Save("UnlockRoomManager")["proxies"]["GUEST_ROOM1"]["currentState"]);
		Assert.DoesNotContain("[Exception]", first + output);
		Assert.DoesNotContain("[host] no ", output);
	}
}
