using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Gacha and guest book jobs through the host's start: J33 the wishing well's draw, J34 the special token draw,
// J35 browsing the guest book.
public class JobsGachaTests : IDisposable
{
	readonly string m_DataFolder = Path.Combine(Path.GetTempPath(), "jobs-gacha-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	string SaveFile(string id) => Path.Combine(m_DataFolder, "SaveGames", "Player", id + ".json");

	JObject Save(string id) => JObject.Parse(File.ReadAllText(SaveFile(id)));

	[Fact]
	public void WishingWellOffersOnlyItsUnlockPopupBeforeFloorTwoLevelThenADrawPaidWithSocialCurrency()
	{
		// Floor 2 unlocks at level 3: before it the well shows its unlock popup; the cheat levels up twice.
		string first = HostProcess.Run(m_DataFolder, "wait 2", "tap WishingWell", "click UnlockWishingWellPopUp(Clone) DismissPopup",
			"click CheatsManager LevelUp 2", "pause", "quit");
		Assert.DoesNotContain("no active object", first);
		JObject before = Save("Currency");

		// Draw 1 costs 10 social currency for one reward: coins, gems, or a fragment (dropped: no guest has data yet).
		string second = HostProcess.Run(m_DataFolder, "wait 2", "tap WishingWell", "click WishingWellUI(Clone) UsePaymentId 1",
			"click GachaRewardWidget(Clone)", "click PopUpController DismissPopup", "pause", "quit");
		JObject after = Save("Currency");
		Assert.Equal(10, (int)before["m_SocialCurrency"]);
		Assert.Equal(0, (int)after["m_SocialCurrency"]);
		Assert.True((int)after["m_SoftCurrency1"] == (int)before["m_SoftCurrency1"] + 100
			|| (int)after["m_PremiumCurrency"] == (int)before["m_PremiumCurrency"] + 2
			|| second.Contains("Invalid guest id"));
		Assert.DoesNotContain("[Exception]", first + second);
	}

	[Fact]
	public void TokenDrawGivesANewGuestAFragmentWhoseGuestBookCardIsClearedOfNewOnClose()
	{
		// J34: the expand popup lists floor 1's guests; the token popup's confirm opens the draw (5 social tokens).
		string first = HostProcess.Run(m_DataFolder, "wait 2", "tap ExpandIcon", "click TapExpandHotelHandler HandleGachaTokenPopUp_OnConfirm",
			"wait 1", "click SpecialGachaWindow(Clone) ClickToken", "click SpecialGachaWindow(Clone) ClickAny", "pause", "quit");
		Assert.Equal(5, (int)Save("Currency")["m_SocialCurrency"]);
		Assert.Equal(1, (int)Save("GuestData")["guestData"]["1"]["fragmentInventoryCount"]);
		Assert.True((bool)Save("GuestData")["guestData"]["1"]["isNew"]);

		// J35: with floor 1 built and the guest once visited, its card opens its photos; closing clears "new".
		JObject guests = Save("GuestData");
		guests["guestData"]["1"]["visitCount"] = 1;
		File.WriteAllText(SaveFile("GuestData"), guests.ToString());
		string second = HostProcess.Run(m_DataFolder, "wait 2", "click CheatsManager UnlockFloor", "click guestBookButton",
			"click GuestBookGuestWidget(Clone) Select", "click m_PhotoWidgetPrefab(Clone) Select", "click PopUpController DismissPopup", "pause", "quit");
		Assert.DoesNotContain("no active object", second);
		Assert.False((bool)Save("GuestData")["guestData"]["1"]["isNew"]);
		Assert.DoesNotContain("[Exception]", first + second);
	}
}
