/*
 * Collects what one level-up grants and turns it into display entries. The Add methods record
 * rewards, and some also grant them at once: currencies go to Currency and products go into
 * Inventory, while unlocks, keys and decos are only recorded. GetRewardsIconsAndDescriptions then
 * builds one RewardInfo per reward with a sprite, label and tooltip. It takes rooms and mills from
 * static data whose unlock level equals this level, not from the recorded room managers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelUpReward
{
    public enum RewardType
    {
        PRODUCT,
        /// <summary>
        /// Alias with the same value as PRODUCT, so KEY follows as 1.
        /// </summary>
        PRODUCTS = PRODUCT,
        KEY,
        ROOM_UNLOCK,
        PRODUCT_UNLOCK,
        SOFT_CURRENCY_1,
        PREMIUM_CURRENCY,
        DECO,
        NEW_FLOOR,
        MILL_UNLOCK
    }

    public struct RewardInfo
    {
        public Sprite sprite;
        public string name;
        public string tooltip;
        public int typeId;
        public RewardType type;

        public RewardInfo(Sprite sprite, string name, string tooltip, int typeId, RewardType type)
        {
            this.sprite = sprite;
            this.name = name;
            this.tooltip = tooltip;
            this.typeId = typeId;
            this.type = type;
        }
    }

    public List<Dictionary<string, object>> unlockedProducts;
    public List<UnlockRoomManager> unlockedRoomManagers;

    /// <summary>
    /// Pairs of id and amount.
    /// </summary>
    public List<Tuple<int, int>> rewardProducts;
    public List<Tuple<int, int>> rewardUnlockItems;
    /// <summary>
    /// Assigned only by AddDeco; the constructor leaves it unset.
    /// </summary>
    public List<DecoStaticData> rewardDecos;

    /// <summary>
    /// Stays -1 unless set; only values above 1 produce a floor entry.
    /// </summary>
    public int rewardNewFloor = -1;

    private int _rewardHardCurrency;
    private int _rewardSoftCurrency1;

    /// <summary>
    /// Results accumulate here and the list is never cleared, so each call to
    /// GetRewardsIconsAndDescriptions appends a new set after any earlier ones.
    /// </summary>
    private List<RewardInfo> rewards = new List<RewardInfo>();

    private int level;

    string NEW_LABEL = "New";
    string BONUS_ITEM = "+{0}";

    public LevelUpReward(int level)
    {
        this.level = level;

        unlockedProducts = new List<Dictionary<string, object>>();
        unlockedRoomManagers = new List<UnlockRoomManager>();
        rewardProducts = new List<Tuple<int, int>>();
        rewardUnlockItems = new List<Tuple<int, int>>();
    }

    public int PremiumCurrency
    {
        get { return _rewardHardCurrency; }
    }

    public int SoftCurrency1
    {
        get { return _rewardSoftCurrency1; }
    }

    /// <summary>
    /// Overwrites the stored amount, so only the last call's value is shown, yet every call credits
    /// the player.
    /// </summary>
    public void AddPremium(int rewardHardCurrency)
    {
        _rewardHardCurrency = rewardHardCurrency;
        Currency.Instance.AddPremium(rewardHardCurrency, Currency.GemSourceType.LevelupReward, false);
    }

    public void AddSoft1(int rewardSoftCurrency)
    {
        _rewardSoftCurrency1 = rewardSoftCurrency;
        Currency.Instance.AddSoft1(rewardSoftCurrency, Currency.CoinSourceType.LevelupReward, false);
    }

    public void AddUnlockedProduct(Dictionary<string, object> product)
    {
        unlockedProducts.Add(product);
    }

    public void AddUnlockedRoom(UnlockRoomManager room)
    {
        unlockedRoomManagers.Add(room);
    }

    public void AddProduct(Tuple<int, int> product)
    {
        // The product goes into the inventory at once, which saves it and raises OnUpdate.
        Inventory.Instance.AddItem(product.Item1, product.Item2);
        rewardProducts.Add(product);
    }

    /// <summary>
    /// Only recorded; nothing is granted here.
    /// </summary>
    public void AddUnlockItem(Tuple<int, int> unlockItem)
    {
        rewardUnlockItems.Add(unlockItem);
    }

    public void AddDeco(List<DecoStaticData> rewardDecos)
    {
        this.rewardDecos = rewardDecos;
    }

    /// <summary>
    /// Entries come in a fixed order: soft currency, premium currency, products, keys, unlocked
    /// products, rooms, mills, decos, then the new floor.
    /// </summary>
    public List<RewardInfo> GetRewardsIconsAndDescriptions()
    {
        if (this._rewardSoftCurrency1 > 0)
        {
            var sprite = Resources.Load<Sprite>("icon-coin");
            // BONUS_ITEM turns 50 into "+50".
            var name = string.Format(BONUS_ITEM, this._rewardSoftCurrency1);

            rewards.Add(new RewardInfo(sprite, name, TextManager.Instance.GetText("name_soft_currency1"), 0, RewardType.SOFT_CURRENCY_1));

        }

        if (this._rewardHardCurrency > 0)
        {
            var sprite = Resources.Load<Sprite>("icon-diamond");
            var name = string.Format(BONUS_ITEM, this._rewardHardCurrency);

            rewards.Add(new RewardInfo(sprite, name, TextManager.Instance.GetText("name_premium_currency"), 0, RewardType.PREMIUM_CURRENCY));

        }

        foreach (Tuple<int, int> productReward in rewardProducts)
        {
            // Products missing from config are left out of the display, although AddProduct has
            // already granted them.
            if (!GameConfig.Instance.products.ContainsKey(productReward.Item1))
                continue;
            var sprite = GameConfig.Instance.products[productReward.Item1]["icon"] as Sprite;
            var name = string.Format(BONUS_ITEM, productReward.Item2);

            rewards.Add(new RewardInfo(sprite, name, string.Empty, productReward.Item1, RewardType.PRODUCT));

        }

        foreach (Tuple<int, int> unlockItem in rewardUnlockItems)
        {
            Tuple<int, string, Sprite> unlockItemInfo = GameConfig.Instance.unlockItems[unlockItem.Item1];

            var sprite = unlockItemInfo.Item3;
            var name = string.Format(BONUS_ITEM, unlockItem.Item2);

            // The tooltip is the unlock item's name from config, a line break, then the text on
            // what keys are for.
            rewards.Add(new RewardInfo(sprite, name, unlockItemInfo.Item2 + "\n" + TextManager.Instance.GetText("tooltip-level_up-keys_purpose"), 0, RewardType.KEY));
        }

        foreach (var product in unlockedProducts)
        {
            var sprite = product["icon"] as Sprite;
            var name = NEW_LABEL;

            rewards.Add(new RewardInfo(sprite, name, string.Empty, product.GetAs<string, object, int>("id"), RewardType.PRODUCT_UNLOCK));
        }

        // Rooms and mills come from static data by matching unlockLevel to this level, not from
        // unlockedRoomManagers.
        IEnumerable<RoomStaticData> rooms = from x in RoomStaticData.GetAll()
            where this.level == x.unlockLevel
            select x;

        var roomSprite = Resources.Load<Sprite>("icon-unlock_room");
        foreach (RoomStaticData room in rooms)
        {
            rewards.Add(new RewardInfo(roomSprite, NEW_LABEL, TextManager.Instance.GetText(room.nameKey), room.roomId, RewardType.ROOM_UNLOCK));
        }

        IEnumerable<MillStaticData> mills = from x in MillStaticData.GetAll()
            where this.level == x.unlockLevel
            select x;

        foreach (MillStaticData mill in mills)
        {
            Sprite millSprite = Resources.Load<Sprite>(mill.iconName);
            rewards.Add(new RewardInfo(millSprite, NEW_LABEL, TextManager.Instance.GetText(mill.nameKey), mill.typeId, RewardType.MILL_UNLOCK));
        }

		foreach(DecoStaticData deco in rewardDecos)
		{
			var decoSprite = Resources.Load<Sprite>(deco.iconName);

			var name = string.Empty;

			var tooltip = TextManager.Instance.GetText(deco.nameTextId);

			rewards.Add(new RewardInfo(decoSprite, name, tooltip, 0, RewardType.DECO));
		}

        // The default -1 and floor 1 both add no entry.
        if (rewardNewFloor > 1)
        {
            var unlockNewFloor =
                Resources.Load<Sprite>("icon-new_floor-01");
            var name = string.Empty;
            var tooltip = string.Format(TextManager.Instance.GetText("tooltip-level_up-floor_unlock"), rewardNewFloor);

            rewards.Add(new RewardInfo(unlockNewFloor, name, tooltip, 0, RewardType.NEW_FLOOR));
        }

        return this.rewards;
    }

    /// <summary>
    /// Picks the source of the text key by room type; a type matching none of the three passes an
    /// empty key to GetText.
    /// </summary>
    string GetMillName(UnlockRoomManager.RoomType roomType, int localId)
    {
        string name = string.Empty;

        if (roomType == UnlockRoomManager.RoomType.SERIAL_MILL)
        {
            name = GameConfig.Instance.mills_serial[localId].GetAs<string, object, string>("text_key");
        }

        if (roomType == UnlockRoomManager.RoomType.PARALLEL_MILL)
        {
            name = GameConfig.Instance.mills_parallel[localId].GetAs<string, object, string>("text_key");
        }

        if (roomType == UnlockRoomManager.RoomType.VILLAGE_HOUSE)
        {
            // For village houses the CSV is read again on every call.
            var dictionary = CSVReader.Read("CSV/mills_base");
            name = dictionary[localId].GetAs<string, object, string>("text_key");
       }

        return TextManager.Instance.GetText(name);
    }
}
