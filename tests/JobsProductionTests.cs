using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Production jobs through the host's start: J23 opening the village's concierge book and a mill, J20 dragging a
// recipe onto a slot, J21 collecting and speeding up, J24 building a mill and finishing its construction, J22
// unlocking a mill slot (the serial mill's for gems, the parallel one's for coins) and a book page. Products
// (CSV/products): 1 wheat (30 s) and 2 eggs (45 s).
public class JobsProductionTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-production-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	JObject Save(string id) => JObject.Parse(File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json")));

	string Analytics() => File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log"));

	static int CountOf(string text, string part) => text.Split(part).Length - 1;

	[Fact]
	public void TheVillageBookOpensAndARecipeDroppedOnASlotStartsItsProductAndTheTradingPostShowsItsPopup()
	{
		// A tap where nothing is (the waypoints carry no collider) closes the book.
		string output = HostProcess.Run(m_DataFolder, "wait 2", "tap Village1", "wait 1",
			"drag UI/Recipe0/RecipeItem Page1/Slot0", "tap Waypoints", "wait 1",
			"tap TradingPost", "wait 1", "click PopUpController DismissPopup", "wait 1", "pause", "quit");

		Assert.Contains("FTUE dispatch event = TRANSITIONED_TO_ROOM", output);
		Assert.Contains("FTUE dispatch event = POPUP_DISMISSED", output);
		Assert.Contains("FTUE dispatch event = VILLAGE_ORDER_STARTED", output);
		Assert.Contains("FTUE dispatch event = EXITED_KITCHEN", output);
		Assert.Equal(1, (int)Save("Refinements")["village_house_0"]["m_ProductId"]);
		Assert.Contains("\"ExitLobby\"", Analytics());
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void ASpedUpProductIsCollectedAtOnceForGemsAndAFinishedOneFromItsStack()
	{
		string output = HostProcess.Run(m_DataFolder, "wait 2", "tap Village1", "wait 1",
			"drag UI/Recipe0/RecipeItem Page1/Slot0", "drag UI/Recipe1/RecipeItem Page1/Slot1",
			"click Page1/Slot1/m_SlotProgressController OnSpeedupClick",
			// The cheat menu's time scale lets the wheat's 30 s pass in one.
			"click CheatsManager set_TimeScale 60", "wait 1", "click CheatsManager set_TimeScale 1",
			"click Stack0 onClick", "pause", "quit");

		Assert.Contains("FTUE dispatch event = PRODUCT_SLOT_SPEEDUP", output);
		JObject inventory = (JObject)Save("Inventory")["inventoryItems"];
		Assert.Equal(1, (int)inventory["1"]);
		Assert.Equal(1, (int)inventory["2"]);
		Assert.True((int)Save("Currency")["m_PremiumCurrency"] < 50);
		Assert.Empty(Save("Refinements"));
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void AMillBuiltInTheBasementFinishesForGemsOpensAndGetsASlotAndTheBookAPage()
	{
		string output = HostProcess.Run(m_DataFolder, "wait 2", "click buildMillsButton", "wait 1",
			"drag m_ItemPrefab(Clone) Slot0", "wait 1",
			// Under construction: the mill's popup offers the gem speed-up; the next touch finishes it.
			"tap serial_kitchen(Clone)", "wait 1", "click UnlockMillsPopup(Clone) CallDelegate", "wait 1",
			"tap serial_kitchen(Clone)", "click serial_kitchen_view(Clone)/m_CloseButton onClose", "wait 1",
			// The second slot and the book's second page open at level 2: at level 1 their buttons are hidden.
			"tap serial_kitchen(Clone)", "wait 1", "click MillSlot1/m_UnlockStateGroups2/UpgradeButton",
			"click Page2/m_AddPageGroup/UnlockButton", "click CheatsManager LevelUp 1",
			"click MillSlot1/m_UnlockStateGroups2/UpgradeButton", "click serial_kitchen_view(Clone)/m_CloseButton onClose", "wait 1",
			"click Page2/m_AddPageGroup/UnlockButton", "pause", "quit");

		Assert.Equal(1, CountOf(output, "[host] no active object named MillSlot1/m_UnlockStateGroups2/UpgradeButton"));
		Assert.Equal(1, CountOf(output, "[host] no active object named Page2/m_AddPageGroup/UnlockButton"));
		Assert.Equal("UNLOCKED", (string)Save("UnlockRoomManager")["proxies"]["SERIAL_MILL1"]["currentState"]);
		Assert.Contains("FTUE dispatch event = EXITED_PREP_KITCHEN", output);
		JObject progression = Save("ProgressionModel");
		Assert.Equal(2, (int)progression["m_MillData"]["serial_kitchen1"]["slotCount"]);
		Assert.Equal(2, (int)progression["m_HeadChefPageData"]["base_kitchen1"]["pageCount"]);
		string analytics = Analytics();
		Assert.Contains("\"MillPurchased\"", analytics);
		Assert.Contains("\"BuildMillSpeedup\"", analytics);
		Assert.Contains("\"SerialMillSlotUnlocked\"", analytics);
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void TheParallelMillBuiltAtLevel2TakesCoinsForItsSlotAndStartsACakeFromTheInventory()
	{
		// Level 2 opens the parallel kitchen, the menu's second item; its cake takes a wheat and an egg.
		string first = HostProcess.Run(m_DataFolder, "click CheatsManager LevelUp 1", "pause", "quit");
		File.WriteAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", "Inventory.json"), "{ \"inventoryItems\": { \"1\": 1, \"2\": 1 } }");
		string output = HostProcess.Run(m_DataFolder, "wait 2", "click buildMillsButton", "wait 1",
			"drag m_ItemPrefab(Clone)[2] Slot1", "wait 1",
			"tap parallel_kitchen(Clone)", "wait 1", "click UnlockMillsPopup(Clone) CallDelegate", "wait 1",
			"tap parallel_kitchen(Clone)", "wait 1", "click MillSlot1/m_UnlockStateGroups2/UpgradeButton",
			"drag Root/Recipe0/RecipeItem MillSlot0", "click parallel_kitchen_view(Clone)/m_CloseButton onClose", "pause", "quit");

		Assert.Equal("UNLOCKED", (string)Save("UnlockRoomManager")["proxies"]["PARALLEL_MILL1"]["currentState"]);
		Assert.Equal(2, (int)Save("ProgressionModel")["m_MillData"]["parallel_kitchen1"]["slotCount"]);
		// 600 coins at level 2, less the mill's 200 and its second slot's 100 (mills_parallel).
		Assert.Equal(300, (int)Save("Currency")["m_SoftCurrency1"]);
		Assert.Equal(5, (int)Save("Refinements")["parallel_kitchen_0"]["m_ProductId"]);
		Assert.Equal(0, (int)Save("Inventory")["inventoryItems"]["2"]);
		Assert.DoesNotContain("[Exception]", first + output);
		Assert.DoesNotContain("[host] no ", output);
	}
}
