using System;
using System.Collections.Generic;
using King.Core.Json;
using UnityEngine;

/// <summary>
/// The player's progression: level and XP, hotel floors, hotel star rating, hotel name, the slot
/// data of each mill and head-chef book, id counters and tutorial flags.
/// Row L of the level table holds what reaching level L grants (coins, gems, products, keys, a
/// floor) and, in its xp column, the total XP at which level L is complete and L+1 is reached.
/// </summary>
public class ProgressionModel
{
	private static ProgressionModel s_Instance;

	public static readonly string PROGRESSION_MODEL_FILE_NAME = "ProgressionModel";

	/// <summary>
	/// Until this level the game still runs its tutorial orders (OrderManagerModel uses the
	/// predefined orders below level 6).
	/// </summary>
	private const int TUTORIAL_END_LEVEL = 6;

	private const string PARALLEL_MILL_TYPE = "parallel_kitchen";
	private const string SERIAL_MILL_TYPE = "serial_kitchen";
	private const string BASE_MILL_TYPE = "base_kitchen";

	/// <summary>
	/// Analytics source of the XP. Starts at its own base, after Currency's enums.
	/// </summary>
	public enum XpSourceType {
		OrderFullfilled = 4001,
		MillUnlocked,
		RoomUpgrade,
		FloorUnlocked,
		Cheat,
	}

	public delegate void LevelUpdateDelegate(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency);

	/// <summary>
	/// Raised once for every level gained, after that level's rewards are credited.
	/// </summary>
	public event LevelUpdateDelegate OnLevelUpdate = (a, b, c, d) => {};
	public event Action OnXpUpdate = () => {};
	/// <summary>
	/// The argument is true when a new highest star rating was reached.
	/// </summary>
	public event Action<bool> OnHotelStarRatingUpdated = (a) => {};
	public event Action OnHotelNameUpdated = () => {};

	[Persister.CloudSerialized]
	private int m_CurrentLevel = 1;

	[Persister.CloudSerialized]
	private int m_Xp;

	/// <summary>
	/// Built floors; 0 until the first floor is built.
	/// </summary>
	[Persister.CloudSerialized]
	private int m_CurrentHotelLevel;

	[Persister.CloudSerialized]
	private int m_HighestHotelStarRating;

	[Persister.CloudSerialized]
	private string m_HotelName = string.Empty;

	[Persister.CloudSerialized]
	private Dictionary<string, MillData> m_MillData = new Dictionary<string, MillData>();

	[Persister.CloudSerialized]
	private Dictionary<string, HeadChefPageUpgradeData> m_HeadChefPageData = new Dictionary<string, HeadChefPageUpgradeData>();

	[Persister.CloudSerialized]
	private uint m_LastTelegramId;

	[Persister.CloudSerialized]
	private uint m_LastOrderId;

	[Persister.CloudSerialized]
	public bool freeSpeedup { get; set; }

	[Persister.CloudSerialized]
	public bool villageCloudRemoved { get; set; }

	[Persister.CloudSerialized]
	public bool basementCloudRemoved { get; set; }

	// Derived from the rooms by UpdateHotelStarRating.
	private int m_TotalRoomRating;
	private float m_HotelStarRating;

	private ProgressionModel() {}

	public static ProgressionModel Instance {
		get {
			if (s_Instance == null) {
				s_Instance = new ProgressionModel();
			}
			return s_Instance;
		}
	}

	[StaticClean]
	public static void StaticClean() {
		s_Instance = null;
	}

	public static void Load() {
		// Without a save the player starts anew, not from what was loaded before (the NPC's hotel).
		Persister.Reset(Instance);
		Persister.Load(PROGRESSION_MODEL_FILE_NAME, Instance);
		Instance.Initialize();
	}

	public static void Save() {
		PlayerDataManager.instance.Save(PROGRESSION_MODEL_FILE_NAME, Instance);
	}

	/// <summary>
	/// Run after a load: adds the slot data of the mills the level has unlocked and listens to
	/// their upgrades, which are saved as they happen. Saves nothing itself (NPC data is loaded
	/// through here too).
	/// </summary>
	public void Initialize() {
		AddUnlockedMillData();

		foreach (MillData data in m_MillData.Values) {
			data.OnUpgraded -= HandleMillDataUpgraded;
			data.OnUpgraded += HandleMillDataUpgraded;
		}
		foreach (HeadChefPageUpgradeData data in m_HeadChefPageData.Values) {
			data.OnUpgraded -= HandleHeadChefPageUpgraded;
			data.OnUpgraded += HandleHeadChefPageUpgraded;
		}
	}

	// Level and XP

	public int currentLevel { get { return m_CurrentLevel; } }

	public int Xp { get { return m_Xp; } }

	public bool isPlayerMaxLevel { get { return m_CurrentLevel >= PlayerLevelStaticData.MaxLevel; } }

	private PlayerLevelStaticData levelData {
		get { return PlayerLevelStaticData.Get(m_CurrentLevel) ?? PlayerLevelStaticData.Empty; }
	}

	/// <summary>
	/// The total XP at which the current level began (0 for level 1).
	/// </summary>
	public int GetCurrentLevelXp() {
		if (1 >= m_CurrentLevel) {
			return 0;
		}
		var data = PlayerLevelStaticData.Get(m_CurrentLevel - 1);
		return null == data ? 0 : data.xp;
	}

	/// <summary>
	/// The total XP that reaches the next level; 0 at the max level.
	/// </summary>
	public int GetNextLevelXp() {
		return isPlayerMaxLevel ? 0 : levelData.xp;
	}

	public int GetXpNeededToNextLevel() {
		return GetNextLevelXp() - m_Xp;
	}

	/// <summary>
	/// Adds the XP, then levels up as many times as the thresholds allow, each level crediting
	/// its rewards and raising OnLevelUpdate before the next.
	/// </summary>
	public void AddXP(int amount, XpSourceType source) {
		if (0 >= amount) {
			Debug.LogWarning("Invalid amount: " + amount);
			return;
		}

		m_Xp += amount;
		GameTracker.TrackXPFlow(m_CurrentLevel, amount, m_Xp, source.ToString(), (int) source);

		while (!isPlayerMaxLevel && m_Xp >= GetNextLevelXp()) {
			LevelUp();
		}

		Save();
		OnXpUpdate();
	}

	private void LevelUp() {
		++m_CurrentLevel;
		PlayerLevelStaticData data = levelData;

		var reward = new LevelUpReward(m_CurrentLevel);
		if (0 < data.rewardSoft1Currency) {
			reward.AddSoft1(data.rewardSoft1Currency);
		}
		if (0 < data.rewardPremiumCurrency) {
			reward.AddPremium(data.rewardPremiumCurrency);
		}

		var pairs = new List<PlayerLevelStaticData.RewardPair>();
		data.GetLevelupProductRewards(pairs);
		foreach (var pair in pairs) {
			reward.AddProduct(new Tuple<int, int>(pair.typeId, pair.amount));
		}
		pairs.Clear();
		data.GetLevelupUnlockItemRewards(pairs);
		foreach (var pair in pairs) {
			reward.AddUnlockItem(new Tuple<int, int>(pair.typeId, pair.amount));
		}

		foreach (var product in GameConfig.Instance.products.Values) {
			if (GetUnlockLevel(product) == m_CurrentLevel) {
				reward.AddUnlockedProduct(product);
			}
		}
		reward.AddDeco(DecoStaticData.GetDecoListForPlayerLevel(m_CurrentLevel));
		reward.rewardNewFloor = data.unlockFloor;

		AddUnlockedMillData();
		Save();

		GameTracker.TrackLevelUp(m_CurrentLevel, Currency.Instance.SoftCurrency1, Currency.Instance.PremiumCurrency, JsonMapper.ToJson(GuestRoom.GetRoomsStarRating()));
		OnLevelUpdate(m_CurrentLevel, data.rewardSoft1Currency, 0, data.rewardPremiumCurrency);

		ShowLevelUpPopup(reward);
	}

	/// <summary>
	/// Queues the level-up popup; it counts as presented when the popup is dismissed. No popup
	/// during the FTUE, as GameLoop only listens to level-ups after it.
	/// </summary>
	private void ShowLevelUpPopup(LevelUpReward reward) {
		if (null == PresentationQueue.Instance || !string.IsNullOrEmpty(GameConfig.FTUEKey)) {
			return;
		}

		var prefab = Resources.Load<LevelUpPopup>("LevelUpPopup");
		if (null == prefab) {
			Debug.LogWarning("Missing prefab = LevelUpPopup");
			return;
		}

		PresentationQueue.Instance.Queue(
			() => {
				GameObject popup = PopUpController.Instance.ShowPopup(prefab.gameObject, true, false);
				popup.GetComponent<LevelUpPopup>().SetReward(reward);
			},
			handler => PopUpController.Instance.OnPopupDismiss += handler,
			handler => PopUpController.Instance.OnPopupDismiss -= handler);
	}

	public bool LevelIsUnlocked(int level) {
		return m_CurrentLevel >= level;
	}

	public bool IsBeforeTutorialEndLevel() {
		return m_CurrentLevel < TUTORIAL_END_LEVEL;
	}

	public bool IsAfterTutorialEndLevel() {
		return !IsBeforeTutorialEndLevel();
	}

	/// <summary>
	/// Styles show from the hotel floor set in settings "style_intro_level", as in
	/// TelegramPopupController.
	/// </summary>
	public bool IsStylesUnlocked() {
		return m_CurrentHotelLevel >= GameConfig.Instance.settings.GetAs<string, object, int>("style_intro_level", 0);
	}

	// Hotel floors

	public int currentHotelLevel { get { return m_CurrentHotelLevel; } }

	/// <summary>
	/// Adds a floor unless all are built, and grants that floor's XP. Cost and requirements are
	/// the caller's to check.
	/// </summary>
	public bool UpgradeHotelLevel() {
		if (GameConfig.Instance.totalFloors <= m_CurrentHotelLevel) {
			return false;
		}

		++m_CurrentHotelLevel;
		Save();

		var data = PlayerLevelStaticData.GetByNextUnlockFloor(m_CurrentHotelLevel);
		if (null != data && 0 < data.unlockFloorReward) {
			AddXP(data.unlockFloorReward, XpSourceType.FloorUnlocked);
		}
		return true;
	}

	public void GetNextFloorUnlockCostAndLevel(out int coinCost, out int requiredLevel, out int requiredRating) {
		int floor = m_CurrentHotelLevel + 1;
		var data = PlayerLevelStaticData.GetByNextUnlockFloor(floor);
		if (null == data) {
			Debug.LogWarning("No level unlocks floor " + floor);
			coinCost = requiredLevel = requiredRating = 0;
			return;
		}

		coinCost = data.unlockFloorCost;
		requiredLevel = data.level;
		requiredRating = data.unlockFloorRequiredStar;
	}

	/// <summary>
	/// The player level that unlocks the floor; int.MaxValue when no level does.
	/// </summary>
	public int GetFloorUnlockLevel(int floor) {
		var data = PlayerLevelStaticData.GetByNextUnlockFloor(floor);
		return null == data ? int.MaxValue : data.level;
	}

	// Hotel star rating

	public float currentTotalRoomRating { get { return m_TotalRoomRating; } }

	/// <summary>
	/// Stars reached plus the fraction of the way to the next threshold; thresholds {1, 3, 6}
	/// and a total of 4 give 2.33.
	/// </summary>
	public float currentHotelStarRating { get { return m_HotelStarRating; } }

	public int highestHotelStarRating { get { return m_HighestHotelStarRating; } }

	/// <summary>
	/// Recomputes the rating from the rooms and raises OnHotelStarRatingUpdated, with true when a
	/// new highest star rating was reached.
	/// </summary>
	public void UpdateHotelStarRating() {
		m_TotalRoomRating = GuestRoom.GetTotalRoomStarRating();

		int[] thresholds = GameConfig.Instance.hotel_star_threshold;
		int previous = 0;
		m_HotelStarRating = 0;
		for (int i = 0; thresholds.Length > i; ++i) {
			if (m_TotalRoomRating < thresholds[i]) {
				m_HotelStarRating += (float)(m_TotalRoomRating - previous) / (thresholds[i] - previous);
				break;
			}
			m_HotelStarRating = i + 1;
			previous = thresholds[i];
		}

		int stars = Mathf.FloorToInt(m_HotelStarRating);
		bool starUp = stars > m_HighestHotelStarRating;
		if (starUp) {
			m_HighestHotelStarRating = stars;
			Save();
		}

		OnHotelStarRatingUpdated(starUp);
	}

	/// <summary>
	/// As UpdateHotelStarRating, once the stars the rooms gained have flown from the given screen
	/// position to the HUD.
	/// </summary>
	public void UpdateHotelStarRating(Vector3 roomScreenPosition) {
		int total = GuestRoom.GetTotalRoomStarRating();
		int gained = total - m_TotalRoomRating;
		if (0 >= gained || null == RewardCollectionEffect.Instance) {
			UpdateHotelStarRating();
			return;
		}

		RewardCollectionEffect.Instance.AnimateUpdatingHotelStarRating(gained, total, roomScreenPosition, UpdateHotelStarRating);
	}

	/// <summary>
	/// The highest star a guest room may have at the current level.
	/// </summary>
	public int MaxRoomStar() {
		return levelData.guestRoomMaxStar;
	}

	// Hotel name

	public string hotelName { get { return m_HotelName; } }

	public void UpdateHotelName(string name) {
		m_HotelName = name;
		Save();
		OnHotelNameUpdated();
	}

	// Mills and products

	public MillData GetMillData(MillStaticData.Category category, int typeId) {
		return GetMillData(GetMillType(category), typeId);
	}

	/// <summary>
	/// Null until the level unlocks the mill; base mills have head-chef page data instead.
	/// </summary>
	public MillData GetMillData(string typeId, int instanceId) {
		MillData data;
		m_MillData.TryGetValue(MillData.MakeUniqueId(typeId, instanceId), out data);
		return data;
	}

	public HeadChefPageUpgradeData GetHeadChefPageUpgradeData(string typeId, int instanceId) {
		HeadChefPageUpgradeData data;
		m_HeadChefPageData.TryGetValue(HeadChefPageUpgradeData.MakeUniqueId(typeId, instanceId), out data);
		return data;
	}

	/// <summary>
	/// The in-game products among the ids that the current level has unlocked, in the ids' order.
	/// </summary>
	public Dictionary<string, object>[] GetUnlockedPoducts(int[] productIds) {
		var result = new List<Dictionary<string, object>>();
		foreach (int id in productIds) {
			Dictionary<string, object> product;
			if (GameConfig.Instance.products.TryGetValue(id, out product) && GetUnlockLevel(product) <= m_CurrentLevel) {
				result.Add(product);
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// The still-locked product of the village house (all base products) or of the given mill
	/// that unlocks first; null when none is locked.
	/// </summary>
	public Dictionary<string, object> GetNextLockedProduct(UnlockRoomManager.RoomType roomType, int typeId = 0) {
		var ids = new List<int>();
		switch (roomType) {
		case UnlockRoomManager.RoomType.VILLAGE_HOUSE:
			var baseProducts = new List<ProductStaticData>();
			ProductStaticData.GetAllBaseProducts(baseProducts);
			baseProducts.ForEach(x => ids.Add(x.typeId));
			break;
		case UnlockRoomManager.RoomType.SERIAL_MILL:
		case UnlockRoomManager.RoomType.PARALLEL_MILL:
			var category = UnlockRoomManager.RoomType.SERIAL_MILL == roomType ? MillStaticData.Category.Serial : MillStaticData.Category.Parallel;
			var mill = MillStaticData.Get(category, typeId);
			if (null != mill) {
				mill.GetProductIds(ids);
			}
			break;
		}

		Dictionary<string, object> result = null;
		foreach (int id in ids) {
			Dictionary<string, object> product;
			if (!GameConfig.Instance.products.TryGetValue(id, out product)) {
				continue;
			}
			int unlockLevel = GetUnlockLevel(product);
			if (unlockLevel > m_CurrentLevel && (null == result || unlockLevel < GetUnlockLevel(result))) {
				result = product;
			}
		}
		return result;
	}

	public int GetUnlockLevel(Dictionary<string, object> product) {
		return product.GetAs<string, object, int>("unlock_level", 1);
	}

	/// <summary>
	/// Gives every mill the level has unlocked its slot data: one slot, marked new until built.
	/// Base mills get their head-chef book with its first page.
	/// </summary>
	private void AddUnlockedMillData() {
		foreach (MillStaticData mill in MillStaticData.GetAll()) {
			if (mill.unlockLevel > m_CurrentLevel) {
				continue;
			}

			if (MillStaticData.Category.Base == mill.category) {
				string key = HeadChefPageUpgradeData.MakeUniqueId(BASE_MILL_TYPE, mill.typeId);
				if (!m_HeadChefPageData.ContainsKey(key)) {
					var data = new HeadChefPageUpgradeData(BASE_MILL_TYPE, mill.typeId, 1);
					data.OnUpgraded += HandleHeadChefPageUpgraded;
					m_HeadChefPageData[key] = data;
				}
			} else {
				string key = MillData.MakeUniqueId(GetMillType(mill.category), mill.typeId);
				if (!m_MillData.ContainsKey(key)) {
					var data = new MillData(GetMillType(mill.category), mill.typeId, 1, true);
					data.OnUpgraded += HandleMillDataUpgraded;
					m_MillData[key] = data;
				}
			}
		}
	}

	private static string GetMillType(MillStaticData.Category category) {
		switch (category) {
		case MillStaticData.Category.Parallel:
			return PARALLEL_MILL_TYPE;
		case MillStaticData.Category.Serial:
			return SERIAL_MILL_TYPE;
		case MillStaticData.Category.Base:
			return BASE_MILL_TYPE;
		default:
			return string.Empty;
		}
	}

	private static void HandleMillDataUpgraded(MillData data) {
		Save();
	}

	private static void HandleHeadChefPageUpgraded(HeadChefPageUpgradeData data) {
		Save();
	}

	// Telegram pacing, from the current level's row

	public int GetTelegramAppearInterval() {
		return levelData.telegramAppearIntervalSeconds;
	}

	public int GetTelegramDecayInterval() {
		return levelData.telegramDecayIntervalSeconds;
	}

	public int GetMaxTelegramCount() {
		return levelData.telegramMaxCount;
	}

	// Id counters

	public uint lastTelegramId {
		get { return m_LastTelegramId; }
		set {
			m_LastTelegramId = value;
			Save();
		}
	}

	public uint IncrementLastOrderId() {
		++m_LastOrderId;
		Save();
		return m_LastOrderId;
	}
}
