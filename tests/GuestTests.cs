/*
 * Tests the gacha draw and the guest book inside the test process, each test on its own temporary
 * data folder. The constructor points GAME_DATA at that folder, starts the persister, resets the
 * static models and creates the PlayerDataManager and GameConfig objects. Dispose deletes the
 * saves, resets the engine and removes the folder. The gacha tests configure payment 2 and grant
 * gems, open the screen through GachaScreen, and then check the gem balance, the fragments summed
 * over all guests and the reward widgets shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary> Guests: the gacha draw and the guest book. </summary>
[Collection("Persister")]
public class GuestTests : IDisposable
{
	readonly string m_DataFolder;

	public GuestTests()
	{
		// The GUID in "N" format makes the folder name unique to this test instance.
		m_DataFolder = Path.Combine(Path.GetTempPath(), "guest-tests-" + Guid.NewGuid().ToString("N"));
		// This variable is process-wide, which is why the assembly runs tests one at a time.
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		// Static state outlives a test in this process: GuestData is cleaned and then initialised
		// again, while the other two models are only cleaned.
		ProgressionModel.StaticClean();
		Currency.StaticClean();
		GuestData.StaticClean();
		GuestData.StaticInit();
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();
		// Initialise gives GameConfig.Instance the gacha table that FragmentsForGems overwrites.
		new GameObject("GameConfig").AddComponent<GameConfig>().Initialise();
	}

	public void Dispose()
	{
		// The saves are deleted first, then the engine is reset, and only then is the folder
		// removed.
		Persister.DeleteSaves();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	static void SetField(object target, string name, object value)
	{
		// GetField returns null for an unknown name, so a misspelt field throws
		// NullReferenceException here.
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary> The gacha screen, its reward widget prefab carrying the button that reveals the next reward. </summary>
	static GachaController GachaScreen()
	{
		var rewardPrefab = Resources.Load<GachaRewardWidget>("GachaRewardWidget");
		rewardPrefab.gameObject.AddComponent<Button>();
		var gacha = (GachaController)Engine.PlainView(typeof(GachaController), "GachaUI");
		SetField(gacha, "m_GachaRewardPrefab", rewardPrefab.gameObject);
		return gacha;
	}

	/// <summary> Payment 2 set to give one reward of two photo fragments for 20 gems. </summary>
	static void FragmentsForGems()
	{
		GameConfig.Instance.gacha[2] = new Dictionary<string, object>
		{
			{ "id", 2 }, { "cost_premium_currency", 20 }, { "reward_count", 1 },
			{ "photo_fragment_weight", 1 }, { "photo_fragment_amount", 2 },
		};
		// Every guest gets GuestData, so a rolled fragment can be credited whichever guest it
		// lands on.
		foreach (var guest in GuestStaticData.GetAll())
		{
			GuestData.New(guest.guestId);
		}
	}

	static int FragmentsHeld()
	{
		// The total is summed over all guests because the test does not fix which guest receives
		// the fragment.
		return GuestData.GetAll().Sum(x => x.fragmentInventoryCount);
	}

	[Fact]
	public void GachaDrawWithEnoughGemsDeductsThemAndCreditsTheRolledFragments()
	{
		FragmentsForGems();
		Currency.Instance.AddPremium(30, Currency.GemSourceType.Cheat);
		var gacha = GachaScreen();

		gacha.UsePaymentId(2);

		// The 30 granted gems minus the 20 the draw costs leave 10, and the one reward gives 2
		// fragments.
		Assert.Equal(10, Currency.Instance.PremiumCurrency);
		Assert.Equal(2, FragmentsHeld());
		var shown = gacha.GetComponentsInChildren<GachaRewardWidget>(true);
		Assert.True(Assert.Single(shown).fragmentImage.gameObject.activeSelf);
	}

	[Fact]
	public void GachaDrawWithoutEnoughGemsIsRefused()
	{
		FragmentsForGems();
		Currency.Instance.AddPremium(10, Currency.GemSourceType.Cheat);
		var gacha = GachaScreen();

		gacha.UsePaymentId(2);

		// The 10 gems are below the cost of 20, so the balance is unchanged and nothing is
		// credited or shown.
		Assert.Equal(10, Currency.Instance.PremiumCurrency);
		Assert.Equal(0, FragmentsHeld());
		Assert.Empty(gacha.GetComponentsInChildren<GachaRewardWidget>(true));
	}

	[Fact]
	public void GuestBookListsTheGuestsWithTheirUnlockState()
	{
		Engine.PlainView(typeof(PopUpController), "PopUpController").gameObject.AddComponent<Image>();
		Engine.PlainView(typeof(HotelTouchManager), "HotelTouchManager");
		Engine.Step();
		// Sorting by unlockFloor puts a guest of the lowest floor first.
		var guests = GuestStaticData.GetAll().OrderBy(x => x.unlockFloor).ToList();
		// Created and visited, this guest is expected to show as Unlocked_Visited.
		GuestData.New(guests[0].guestId).Visit();
		// Floor 1 is open; the other guests' floors are not.
		GameConfig.Instance.totalFloors = 2;
		// With totalFloors at 2, one hotel upgrade opens floor 1 only.
		ProgressionModel.Instance.UpgradeHotelLevel();
		var button = new GameObject("GuestBookButton").AddComponent<GuestBookButtonManager>();

		button.ShowPopup(Resources.Load<GuestBookWindow>("GuestBookWindow").gameObject);

		var widgets = PopUpController.Instance.GetComponentsInChildren<GuestBookGuestWidget>(true);
		Assert.Equal(guests.Count, widgets.Length);
		// ToDictionary throws on a repeated guest id, so this also checks that each guest has a
		// single widget.
		var states = widgets.ToDictionary(x => x.guestStaticData.guestId, x => x.state);
		Assert.Equal(GuestBookGuestWidget.State.Unlocked_Visited, states[guests[0].guestId]);
		Assert.All(guests.Skip(1), x => Assert.Equal(GuestBookGuestWidget.State.Locked, states[x.guestId]));
	}
}
