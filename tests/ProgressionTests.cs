/*
 * Tests the progression model: XP gains and the level-ups they cause with their rewards, the cap
 * at the last level, floor unlocks, the hotel star rating built from room ratings, and saving and
 * loading the model. Each test gets its own data folder, named by a new GUID and pointed to by
 * GAME_DATA. The constructor configures GameConfig, loads the level table and cleans the
 * progression, currency and inventory statics. Dispose deletes saves, resets the engine and
 * removes the folder. RatedRoom implements IRoomController with only a star rating, so the star
 * tests can register rooms without building any scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs classes in one collection one after another, which keeps these tests from sharing the
/// static Persister and the GAME_DATA variable at the same time.
/// </summary>
[Collection("Persister")]
public class ProgressionTests : IDisposable
{
	readonly string m_DataFolder;
	readonly GameConfig m_Config;

	public ProgressionTests()
	{
		// xUnit builds a new instance for each test, so each test writes to a folder no other test
		// uses.
		m_DataFolder = Path.Combine(Path.GetTempPath(), "progress-tests-" + Guid.NewGuid().ToString("N"));
		// The variable is set before the Persister and PlayerDataManager are set up below.
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Persister.allowFlush = true;
		Persister.Initialize(PlayerDataManager.s_PlayerPersistentPath);
		new GameObject("PlayerDataManager").AddComponent<PlayerDataManager>();

		m_Config = new GameObject("GameConfig").AddComponent<GameConfig>();
		m_Config.products = new Dictionary<int, Dictionary<string, object>>();
		m_Config.settings = new Dictionary<string, object>();
		// Room-star totals at which each hotel star is reached; the star rating test relies on 3
		// and 6 being the second and third entries.
		m_Config.hotel_star_threshold = new[] { 1, 3, 6, 9, 12 };
		// Two floors is why the floor test expects a third hotel upgrade to be refused.
		m_Config.totalFloors = 2;
		// The table loads once per process; a second Load stops at its first row.
		PlayerLevelStaticData.Load("player_level");

		// The statics are cleaned after GameConfig is in place, so each test starts from a new
		// model, zero currency and an empty inventory.
		ProgressionModel.StaticClean();
		Currency.StaticClean();
		Inventory.StaticClean();
		Inventory.StaticInit();
		GuestRoom.ClearRoomControllers();
	}

	public void Dispose()
	{
		// Rooms registered by the star rating test are static and would otherwise carry into the
		// next test.
		GuestRoom.ClearRoomControllers();
		Persister.DeleteSaves();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	[Fact]
	public void XpAcrossTwoThresholdsRaisesOneLevelUpdatePerLevelWithItsRewards()
	{
		var model = ProgressionModel.Instance;
		PlayerLevelStaticData level2 = PlayerLevelStaticData.Get(2), level3 = PlayerLevelStaticData.Get(3);
		var events = new List<int[]>();
		// The fourth value records the coin balance when the event fires, so the asserts show each
		// level's soft reward is credited before its event is raised.
		model.OnLevelUpdate += (level, soft1, soft2, hard) => events.Add(new[] { level, soft1, hard, Currency.Instance.SoftCurrency1 });

		// From level 1, level 2's XP value crosses two thresholds, raising one event for level 2
		// and one for level 3.
		model.AddXP(level2.xp, ProgressionModel.XpSourceType.Cheat);

		Assert.Equal(3, model.currentLevel);
		Assert.Equal(2, events.Count);
		Assert.Equal(new[] { 2, level2.rewardSoft1Currency, level2.rewardPremiumCurrency, level2.rewardSoft1Currency }, events[0]);
		Assert.Equal(new[] { 3, level3.rewardSoft1Currency, level3.rewardPremiumCurrency, level2.rewardSoft1Currency + level3.rewardSoft1Currency }, events[1]);
		Assert.Equal(level2.rewardPremiumCurrency + level3.rewardPremiumCurrency, Currency.Instance.PremiumCurrency);
		// The inventory was cleaned in the constructor, so every quantity found comes from these
		// level-up rewards.
		var products = new List<PlayerLevelStaticData.RewardPair>();
		level2.GetLevelupProductRewards(products);
		level3.GetLevelupProductRewards(products);
		foreach (var product in products)
		{
			Assert.Equal(product.amount, Inventory.Instance.GetItemQuantity(product.typeId));
		}
		// The XP bar runs from level 3's start to its end.
		Assert.Equal(level2.xp, model.GetCurrentLevelXp());
		Assert.Equal(level3.xp, model.GetNextLevelXp());
		Assert.Equal(level3.xp - level2.xp, model.GetXpNeededToNextLevel());
	}

	[Fact]
	public void XpStopsLevellingAtTheLastLevelAndShowsAFullBar()
	{
		var model = ProgressionModel.Instance;
		int levelUps = 0;
		model.OnLevelUpdate += (level, soft1, soft2, hard) => ++levelUps;

		// Twice the last level's XP is sure to pass its threshold; starting at level 1 gives
		// MaxLevel - 1 level-ups.
		model.AddXP(PlayerLevelStaticData.Get(PlayerLevelStaticData.MaxLevel).xp * 2, ProgressionModel.XpSourceType.Cheat);

		Assert.True(model.isPlayerMaxLevel);
		Assert.Equal(PlayerLevelStaticData.MaxLevel - 1, levelUps);
		Assert.Equal(0, model.GetNextLevelXp());
	}

	[Fact]
	public void FloorsUnlockInTurnFromTheLevelTableUpToTheLastFloor()
	{
		var model = ProgressionModel.Instance;
		int cost, level, rating;

		// The hotel starts at level 0, so this first upgrade takes it to 1, and the next floor to
		// unlock is 2.
		Assert.True(model.UpgradeHotelLevel());
		model.GetNextFloorUnlockCostAndLevel(out cost, out level, out rating);
		PlayerLevelStaticData floor2 = PlayerLevelStaticData.GetByNextUnlockFloor(2);
		Assert.Equal(new[] { floor2.unlockFloorCost, floor2.level, floor2.unlockFloorRequiredStar }, new[] { cost, level, rating });
		Assert.Equal(floor2.level, model.GetFloorUnlockLevel(2));

		Assert.True(model.UpgradeHotelLevel());
		// The XP before this upgrade is zero, so the whole XP total is floor 2's unlock reward.
		Assert.Equal(floor2.unlockFloorReward, model.Xp);
		// totalFloors is 2, so a third upgrade is refused and the level stays at 2.
		Assert.False(model.UpgradeHotelLevel());
		Assert.Equal(2, model.currentHotelLevel);
	}

	[Fact]
	public void StarRatingFollowsTheRoomsAgainstTheThresholds()
	{
		var model = ProgressionModel.Instance;
		var starUps = new List<bool>();
		// One entry per change: true when the rating rises, false when it drops.
		model.OnHotelStarRatingUpdated += starUps.Add;

		GuestRoom.AddRoomController(1, new RatedRoom(2.5f));
		GuestRoom.AddRoomController(2, new RatedRoom(2f));
		model.UpdateHotelStarRating();

		// 2 + 2 = 4 room stars: past 3 (2 stars), a third of the way to 6.
		Assert.Equal(4f, model.currentTotalRoomRating);
		Assert.Equal(2f + 1f / 3f, model.currentHotelStarRating, 3);
		// The highest rating holds whole stars: 2.33 is kept as 2.
		Assert.Equal(2, model.highestHotelStarRating);

		GuestRoom.ClearRoomControllers();
		model.UpdateHotelStarRating();

		// With no rooms the total is 0, below the first threshold of 1.
		Assert.Equal(0f, model.currentHotelStarRating);
		// The highest rating is not lowered when the current one drops.
		Assert.Equal(2, model.highestHotelStarRating);
		Assert.Equal(new[] { true, false }, starUps);
	}

	[Fact]
	public void ModelSavesAndLoadsBack()
	{
		var model = ProgressionModel.Instance;
		model.AddXP(PlayerLevelStaticData.Get(1).xp, ProgressionModel.XpSourceType.Cheat);
		model.UpgradeHotelLevel();
		GuestRoom.AddRoomController(1, new RatedRoom(1f));
		model.UpdateHotelStarRating();
		model.UpdateHotelName("Grand Test");
		// Flush writes the save before StaticClean drops the model held in memory, so Load has to
		// rebuild it from disk.
		Persister.Flush();

		ProgressionModel.StaticClean();
		ProgressionModel.Load();

		model = ProgressionModel.Instance;
		// Level 1's XP from a new player reaches level 2, as in the first test.
		Assert.Equal(2, model.currentLevel);
		Assert.Equal(PlayerLevelStaticData.Get(1).xp, model.Xp);
		Assert.Equal(1, model.currentHotelLevel);
		// One room star meets the first threshold of 1, giving one star.
		Assert.Equal(1, model.highestHotelStarRating);
		Assert.Equal("Grand Test", model.hotelName);
	}

	/// <summary> A guest room that only reports a star rating. </summary>
	class RatedRoom : IRoomController
	{
		readonly float m_Stars;
		public RatedRoom(float stars) { m_Stars = stars; }
		/// <summary>
		/// forceRecalculate is ignored; the score carries only the star rating.
		/// </summary>
		public RoomScoreInfo GetScoreInfo(bool forceRecalculate) { return new RoomScoreInfo { starRating = m_Stars }; }

		public event Action<IRoomController> OnUpgraded { add { } remove { } }
		public event Action<IRoomController> OnDecoAddedOrRemoved { add { } remove { } }
		public int roomId => 0;
		public int level => 1;
		public Transform roomTransform => null;
		public Camera roomCamera => null;
		public Bounds roomBounds => default;
		public RoomStaticData staticData => null;
		public void Initialize(Camera roomCamera, RoomPieceRefs roomComponents) { }
		public void Resize(RoomPieceRefs roomComponents) { }
		public void Reset() { }
		public void Load(RoomControllerData data) { }
		public void Save(RoomControllerData data) { }
		public bool CanUpgrade() => false;
		public void Upgrade() { }
		public void AdjustDecoPositionsForUpgrade() { }
		/// <summary>
		/// The cast truncates, so a room built with 2.5 reports 2.
		/// </summary>
		public int GetCurrentStarRating() => (int)m_Stars;
		public bool HasValidStarRatingForGuest() => true;
		public int GetDecoCount() => 0;
		public int GetRoomMaxDecoCount() => 0;
		public bool IsFull() => false;
		public void AddDeco(IDecoController deco) { }
		public void RemoveDeco(IDecoController deco) { }
		public bool ContainsDeco(IDecoController deco) => false;
		public bool CanPlaceDeco(IDecoController deco, Vector3 worldPosition, bool checkStoreCollisions = true) => false;
		public void ClearCollision() { }
		public void HideOverlayGrid(bool hideAll) { }
		public void SetAllDecoVisible(bool value) { }
		public void SetAllDecoVisibleForRoomCamera(bool value) { }
		public Vector3 WorldToGridPoint(Vector3 worldPoint) => worldPoint;
		public Vector3 GridToWorldPoint(Vector3 gridPoint) => gridPoint;
		public Vector3 ConstrainWithinFloorGridBounds(Vector3 gridPoint, Rect floorRect) => gridPoint;
		public bool RaycastFloor(Ray ray, out Vector3 hitPoint) { hitPoint = default; return false; }
		public bool RaycastCeil(Ray ray, out Vector3 hitPoint) { hitPoint = default; return false; }
		public bool RaycastWall(Ray ray, out RaycastHit hit, out Direction wallDirection) { hit = default; wallDirection = default; return false; }
	}
}
