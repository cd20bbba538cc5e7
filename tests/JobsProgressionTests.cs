using System;
using System.IO;
using Xunit;

// Progression jobs through the host's start (J27 product inventory and tooltips, J29 currencies and their HUD
// feedback, J30 XP and the level-up popup, J32 hotel progress and its name).
public class JobsProgressionTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-progression-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	string Save(string id) => File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json"));

	[Fact]
	public void ALevelUpCreditsItsRewardsShowsThePopupAndItsProductsFillTheInventoryWindow()
	{
		// The cheat adds the XP that level 2 needs; the popup shows its rewards (100 coins, 5 gems, 5 of product
		// 1), whose icons fly to the HUD when it closes. The inventory window then lists the product, whose tooltip
		// a held finger opens, where the window holds it.
		string output = HostProcess.Run(m_DataFolder, "wait 1.5", "click CheatsManager LevelUp 1", "hold Icon 1",
			"click LevelUpPopup(Clone) DismissPopup", "wait 1.5", "click inventoryButton", "where InventoryWindow(Clone)/m_QuantityText",
			"hold m_TooltipTouchTrigger 1", "where InventoryWindow(Clone)/m_TooltipPopup", "click InventoryWindow(Clone) onCloseClicked", "pause", "quit");

		Assert.DoesNotContain("[Exception]", output);
		Assert.DoesNotContain("[host] no active object", output);
		Assert.Contains("\"m_CurrentLevel\": 2,", Save("ProgressionModel"));
		Assert.Contains("\"m_SoftCurrency1\": 600,", Save("Currency"));
		Assert.Contains("\"m_PremiumCurrency\": 55,", Save("Currency"));
		string analytics = File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log"));
		Assert.Contains(",2,100,600,\"LevelupReward\",", analytics);
		Assert.Contains(",2,5,55,\"LevelupReward\",", analytics);
		Assert.Matches("\"1\": 5", Save("Inventory"));
		Assert.Contains("[host] InventoryWindow(Clone)/m_QuantityText at", output);
		Assert.Contains("[host] InventoryWindow(Clone)/m_TooltipPopup at", output);
	}

	[Fact]
	public void TheHotelProgressPopupRenamesTheHotel()
	{
		// Closed with the name left empty, the edit falls back to the model's name; then it is renamed. The HUD shows
		// the level and the name apart.
		string output = HostProcess.Run(m_DataFolder, "wait 1.5", "where progressionPanel/hotelName", "click HotelStarRatingWidget",
			"click HotelProgressPopup(Clone) HandleAnimationCompleted", "click HotelProgressPopup(Clone) HandleStartEditName",
			"click HotelProgressPopup(Clone) HandleClickClose", "click HotelStarRatingWidget", "click HotelProgressPopup(Clone) HandleStartEditName",
			"click m_NameInputField set_text Grand", "click HotelProgressPopup(Clone) HandleClickClose", "pause", "quit");

		Assert.DoesNotContain("[Exception]", output);
		Assert.Contains("[host] progressionPanel/hotelName at", output);
		Assert.Contains("HOTEL_PROGRESS_POPUP_OPENED", output);
		Assert.Contains("HOTEL_PROGRESS_POPUP_EDIT_NAME_END", output);
		Assert.Contains("\"m_HotelName\": \"Grand\",", Save("ProgressionModel"));
	}
}
