using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Hotel jobs through the host's start: J9 expanding the hotel (floors 1 and 2), J7 unlocking a guest room with coins, J6
// entering and leaving it, J8 upgrading it, J5 the hotel view's pan and pinch, J10 the overview screen. Coins and the
// player level are set in the save the next start loads.
public class JobsHotelTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-hotel-" + Guid.NewGuid().ToString("N"));

	static readonly string[] BuildFloorOne =
	{
		"wait 2", "tap ExpandIcon", "click HotelExpansionPopup(Clone) ClickUpgrade", "wait 2",
		"click GuestsUnlockedPopup(Clone) StartAnimationSequence",
	};

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	JObject Save(string id) => JObject.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json")));

	void SetCoins(int coins)
	{
		string file = Path.Combine(m_DataFolder, "SaveGames", "Player", "Currency.json");
		JObject currency = JObject.Parse(File.ReadAllText(file));
		currency["m_SoftCurrency1"] = coins;
		File.WriteAllText(file, currency.ToString());
	}

	string Room1State() => (string)Save("UnlockRoomManager")["proxies"]["GUEST_ROOM1"]["currentState"];

	[Fact]
	public void ExpandBuildsFloorOneWhoseRoomIsRefusedWithTooFewCoinsUnlockedWithEnoughEnteredLeftAndUpgraded()
	{
		string first = HostProcess.Run(m_DataFolder, BuildFloorOne[0], BuildFloorOne[1], BuildFloorOne[2], BuildFloorOne[3], BuildFloorOne[4], "pause", "quit");
		Assert.Contains("EXPAND_HOTEL_POPUP_SHOWN", first);
		Assert.Equal(1, (int)Save("ProgressionModel")["m_CurrentHotelLevel"]);
		Assert.Equal("UNLOCKABLE", Room1State());
		Assert.Contains("\"HotelFloorUnlocked\"", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));

		// Room 1 costs 100 coins.
		SetCoins(50);
		string refused = HostProcess.Run(m_DataFolder, "wait 2", "tap Room1", "click UnlockGuestRoomByCashPopup(Clone) CallDelegate", "pause", "quit");
		Assert.DoesNotContain("ROOM_UNLOCK_STARTED", refused);
		Assert.Equal("UNLOCKABLE", Room1State());
		Assert.Equal(50, (int)Save("Currency")["m_SoftCurrency1"]);

		SetCoins(500);
		string unlocked = HostProcess.Run(m_DataFolder, "wait 2", "tap Room1", "click UnlockGuestRoomByCashPopup(Clone) CallDelegate", "wait 3",
			"click GuestRoomWindow(Clone) ClickCloseButton", "wait 2", "tap Room1", "wait 2", "pause", "quit");
		Assert.Contains("GUESTROOM_UNLOCKED", unlocked);
		Assert.Equal("UNLOCKED", Room1State());
		Assert.Equal(400, (int)Save("Currency")["m_SoftCurrency1"]);
		Assert.Equal(1, (int)Save("HotelManager")["proxies"]["1"]["roomLevel"]);
		// Left through the room window's close, entered again by a tap (EnterRoom 37040, LeaveRoom 37041).
		Assert.Matches("(?s)37041 .*37040 ", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));

		// J8: room level 2 asks for player level 2 (set in the save) and costs 200 coins.
		string file = Path.Combine(m_DataFolder, "SaveGames", "Player", "ProgressionModel.json");
		JObject progression = JObject.Parse(File.ReadAllText(file));
		progression["m_CurrentLevel"] = 2;
		File.WriteAllText(file, progression.ToString());
		string upgraded = HostProcess.Run(m_DataFolder, "wait 2", "tap Room1", "wait 2", "click GuestRoomWindow(Clone) HandleUpgradeClick",
			"click UpgradeGuestRoomPopup(Clone) HandleUpgrade", "wait 2", "pause", "quit");
		Assert.Contains("ROOM_UPGRADED", upgraded);
		Assert.Equal(2, (int)Save("HotelManager")["proxies"]["1"]["roomLevel"]);
		Assert.Equal(200, (int)Save("Currency")["m_SoftCurrency1"]);

		// J9 again: floor 2 asks for level 3, 500 coins and a hotel star (a bed in room 1, whose star-up popup shows
		// first); it holds rooms 3 and 4, and the camera pans to its second room.
		progression["m_CurrentLevel"] = 3;
		File.WriteAllText(file, progression.ToString());
		SetCoins(500);
		file = Path.Combine(m_DataFolder, "SaveGames", "Player", "HotelManager.json");
		JObject hotel = JObject.Parse(File.ReadAllText(file));
		hotel["proxies"]["1"]["decos"]["proxy"]["1"] = new JObject { ["instanceId"] = 1, ["typeId"] = 1, ["roomId"] = 1 };
		File.WriteAllText(file, hotel.ToString());
		string floorTwo = HostProcess.Run(m_DataFolder, "wait 2", "click PopUpController DismissPopup", "wait 1", "tap ExpandIcon",
			"click HotelExpansionPopup(Clone) ClickUpgrade", "wait 3", "where Main Camera", "pause", "quit");
		Assert.Equal(2, (int)Save("ProgressionModel")["m_CurrentHotelLevel"]);
		Assert.DoesNotContain("Did not find RoomController", floorTwo);
		Assert.Contains("Main Camera at (3, 10, -40)", floorTwo);
		Assert.Equal("UNLOCKABLE", (string)Save("UnlockRoomManager")["proxies"]["GUEST_ROOM4"]["currentState"]);

		Assert.DoesNotContain("[Exception]", first + refused + unlocked + upgraded + floorTwo);
	}

	[Fact]
	public void DragPansAndPinchZoomsTheHotelViewAndTheOverviewOpensAndCloses()
	{
		// Then floor 1 and room 1 (unlocked with the start's coins), whose overlay the overview shows.
		string output = HostProcess.Run(m_DataFolder, "wait 2", "drag Lobby WishingWell", "wait 0.5", "where Main Camera", "pinch Lobby 2", "where Main Camera",
			BuildFloorOne[1], BuildFloorOne[2], BuildFloorOne[3], BuildFloorOne[4], "tap Room1", "click UnlockGuestRoomByCashPopup(Clone) CallDelegate", "wait 3",
			"click GuestRoomWindow(Clone) ClickCloseButton", "wait 2", "click overviewButton", "wait 1", "where OverviewUI/m_WorldCanvas/OverViewUI(Clone)",
			"where OverviewUI/m_CloseButton", "click OverviewUI OnStyleChangeGuest true", "click OverviewUI CloseButtonClicked", "where OverviewUI", "quit");
		// The finger moved left over the hotel: the camera follows the other way; then the pinch halves its distance.
		Assert.Matches(@"Main Camera at \([1-9][0-9.]*, [0-9.]+, -40\)", output);
		Assert.Matches(@"Main Camera at \([0-9.]+, -?[0-9.]+, -(1[5-9]|2[0-9])(\.[0-9]+)?\)", output);
		Assert.Contains("OVERVIEW_SCREEN_SHOWN", output);
		// Room 1's overlay on the overview's world canvas, and the overview's own close button.
		Assert.Contains("[host] OverviewUI/m_WorldCanvas/OverViewUI(Clone) at (-3, ", output);
		Assert.Contains("[host] OverviewUI/m_CloseButton at", output);
		Assert.Contains("OVERVIEW_GUEST_STAY_DURATION_SHOWN", output);
		Assert.Contains("[host] no active object named OverviewUI", output);
		Assert.DoesNotContain("[Exception]", output);
	}
}
