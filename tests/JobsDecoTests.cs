using System;
using System.IO;
using Xunit;

// Decoration jobs through the host's start (J25 decorate a room, J26 paint wallpaper, J28 a guest's deco set,
// J31 the hotel star-up that decorating earns). Floor 1 is built by the expand flow (J9) and room 1 bought (J7).
public class JobsDecoTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-deco-" + Guid.NewGuid().ToString("N"));

	static readonly string[] s_BuildFloorOne =
	{
		"wait 2", "tap ExpandIcon", "click HotelExpansionPopup(Clone) ClickUpgrade", "wait 2",
		"click GuestsUnlockedPopup(Clone) StartAnimationSequence", "wait 1",
	};

	// Buying room 1 takes the player into it, its window showing the deco inventory (generic tab: bed, wallpaper).
	static readonly string[] s_EnterRoomOne = { "tap Room1", "click UnlockGuestRoomByCashPopup(Clone) CallDelegate", "wait 3" };

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	string Save(string id) => File.ReadAllText(Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json"));

	string Run(params string[][] parts)
	{
		string output = HostProcess.Run(m_DataFolder, Concat(parts));
		Assert.DoesNotContain("[Exception]", output);
		Assert.DoesNotContain("[host] no active object", output);
		return output;
	}

	static string[] Concat(string[][] parts)
	{
		var all = new System.Collections.Generic.List<string>();
		foreach (string[] part in parts)
			all.AddRange(part);
		return all.ToArray();
	}

	[Fact]
	public void ABedIsBoughtRotatedMovedArchivedAndPlacedAgainAndLeavingTheRoomRaisesTheHotelStar()
	{
		string output = Run(s_BuildFloorOne, s_EnterRoomOne, new[]
		{
			"drag deco_inventory-0 Room1", "wait 0.5", "click DecoPlacementWidget(Clone) ClickRotate", "wait 0.5",
			"click DecoPlacementWidget(Clone) ClickConfirm", "wait 1",
			"hold deco_bed_1(Clone) 2.5", "wait 0.5", "click DecoPlacementWidget(Clone) ClickConfirm", "wait 0.5",
			"hold deco_bed_1(Clone) 2.5", "wait 0.5", "click DecoPlacementWidget(Clone) ClickInventory", "wait 1.5",
			"drag deco_inventory-0 Room1", "wait 0.5", "click DecoPlacementWidget(Clone) ClickConfirm", "wait 1",
			"click GuestRoomWindow(Clone) ClickCloseButton", "wait 3",
			"click HotelStarRatingAnimLv01(Clone) HandleAnimationComplete", "click PopUpController DismissPopup", "pause", "quit",
		});

		string analytics = File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log"));
		// Bought for 50 coins, turned once; moved in place; sent back to the inventory; placed from it.
		Assert.Contains(",1,1,\"Buy\",\"NA\",50,0,1]", analytics);
		Assert.Contains("-50,350,\"DecoPurchased\"", analytics);
		Assert.Contains(",1,1,\"Move\",", analytics);
		Assert.Contains(",1,1,\"Archive\",", analytics);
		Assert.Contains(",1,1,\"PlaceExisting\",", analytics);
		Assert.Contains("\"total\": 1,\n      \"used\": 1", Save("DecoInventory").Replace("\r", ""));
		Assert.Contains("\"typeId\": 1,", Save("HotelManager"));
		// The bed's points give room 1 its first star, and the hotel its first: the newspaper popup.
		Assert.Contains("HOTEL_STAR_UP", output);
		Assert.Contains("NEWSPAPER_ANIMATION_COMPLETED", output);
		Assert.Contains("\"m_HighestHotelStarRating\": 1,", Save("ProgressionModel"));

		// After a restart the bed in the room still counts as used: one more bed of each type makes two, one of them used.
		Run(new[] { "wait 2", "click CheatsManager AddDecoOfAllTypes 1", "pause", "quit" });
		Assert.Contains("\"1\": {\n      \"total\": 2,\n      \"used\": 1", Save("DecoInventory").Replace("\r", ""));
	}

	[Fact]
	public void AWallpaperDraggedOntoAWallIsBoughtAndStaysOnTheRoom()
	{
		Run(s_BuildFloorOne, s_EnterRoomOne, new[]
		{
			"drag deco_inventory-1 Wall1", "wait 0.5", "click DecoWallpaperPlacementWidget(Clone) ClickConfirm", "wait 1", "pause", "quit",
		});

		Assert.Contains(",1,3,\"Buy\",\"NA\",40,0,0]", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));
		Assert.Contains("\"m_SoftCurrency1\": 360,", Save("Currency"));
		Assert.Contains("\"wallpaperTypeId\": 3,", Save("HotelManager"));

		// After a restart the painted wallpaper still counts as used, so painting it again buys another.
		Run(new[] { "wait 2", "tap Room1", "wait 2", "drag deco_inventory-1 Wall2", "wait 0.5",
			"click DecoWallpaperPlacementWidget(Clone) ClickConfirm", "wait 1", "pause", "quit" });
		Assert.Contains("\"m_SoftCurrency1\": 320,", Save("Currency"));
		Assert.DoesNotContain("PlaceExisting", File.ReadAllText(Path.Combine(m_DataFolder, "analytics.log")));
	}

	[Fact]
	public void AGuestsLevelUpUnlocksTheDecoOfTheirSet()
	{
		// Guest 1 (deco set 2) reaches level 1: the plant (deco 4, set 2, guest level 1) is unlocked.
		Run(s_BuildFloorOne, new[] { "click DecoInventoryManager TestGuestLevelUp", "pause", "quit" });

		Assert.Matches("\"m_UnlockedGuestDecoList\": \\[\\s*4\\s*\\]", Save("DecoInventory"));
	}
}
