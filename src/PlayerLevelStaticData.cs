/*
 * Holds the player level table as a list in which index i is level i+1. Load appends rows from a
 * CSV file only while each row's id continues that sequence, so MaxLevel is simply the list count
 * and Get just indexes by level - 1. Each level also carries two lists of reward pairs copied from
 * its row, and callers read them through the append-style getters. GetByNextUnlockFloor scans the
 * same list to find the level that opens a given floor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CollectionExtensions;
public class PlayerLevelStaticData {
    /// <summary>
    /// The invariant that element i is level i+1 is kept by the id check in Load.
    /// </summary>
    private static List<PlayerLevelStaticData> s_LevelData = new List<PlayerLevelStaticData>();
    /// <summary>
    /// Built with the private constructor, so every number is 0 and both reward lists are empty.
    /// </summary>
    public static readonly PlayerLevelStaticData Empty = new PlayerLevelStaticData();

    /// <summary>
    /// One reward entry: a type id and an amount taken from the pairs that Load reads out of the
    /// row.
    /// </summary>
    public struct RewardPair {
        public int typeId;
        public int amount;
    }

    private List<RewardPair> m_LevelupProductRewards = new List<RewardPair>();
    private List<RewardPair> m_LevelupUnlockItemRewards = new List<RewardPair>();

    /// <summary>
    /// Used only to build Empty.
    /// </summary>
    private PlayerLevelStaticData() {}

    public PlayerLevelStaticData(int level, int xp, 
        int rewardSoft1Currency, int rewardPremiumCurrency, 

        int unlockFloor, int unlockFloorCost, int unlockFloorReward, int unlockFloorRequiredStar,
        int guestRoomMaxStar, 
        int telegramAppearIntervalSeconds, 
        int telegramDecayIntervalSeconds, 
        int telegramMaxCount, 
        int maxDecoStyleValue, 
        int orderDeleteTime,
        int orderRefreshTime,
        int rewardFriendCurrencyMin,
        int rewardFriendCurrencyMax) {

        this.level = level;
        this.xp = xp;
        this.rewardSoft1Currency = rewardSoft1Currency;
        this.rewardPremiumCurrency = rewardPremiumCurrency;

        this.unlockFloor = unlockFloor;
        this.unlockFloorCost = unlockFloorCost;
        this.unlockFloorReward = unlockFloorReward;
        this.unlockFloorRequiredStar = unlockFloorRequiredStar;
        
        this.guestRoomMaxStar = guestRoomMaxStar;

        this.telegramAppearIntervalSeconds = telegramAppearIntervalSeconds;
        this.telegramDecayIntervalSeconds = telegramDecayIntervalSeconds;
        this.telegramMaxCount = telegramMaxCount;

        this.maxDecoStyleValue = maxDecoStyleValue;

        this.orderDeleteTime = orderDeleteTime;
        this.orderRefreshTime = orderRefreshTime;

        this.rewardFriendCurrencyMin = rewardFriendCurrencyMin;
        this.rewardFriendCurrencyMax = rewardFriendCurrencyMax;
    }

    public int level { get; private set; }

    public int xp { get; private set; }

    public int rewardSoft1Currency { get; private set; }

    public int rewardPremiumCurrency { get; private set; }

    //Floor
    public int unlockFloor { get; private set; }

    public int unlockFloorCost { get; private set; }

    public int unlockFloorReward { get; private set; }

    public int unlockFloorRequiredStar { get; private set; }

    public int guestRoomMaxStar { get; private set; }

    public int telegramAppearIntervalSeconds { get; private set; }

    public int telegramDecayIntervalSeconds { get; private set; }

    public int telegramMaxCount { get; private set; }

    //Deco style
    public int maxDecoStyleValue { get; private set; }

    public int orderDeleteTime { get; private set; }

    public int orderRefreshTime { get; private set; }

    public int rewardFriendCurrencyMin { get; private set; }

    public int rewardFriendCurrencyMax { get; private set; }

    /// <summary>
    /// Valid only because levels are stored without gaps from 1; for example, 30 loaded rows give
    /// MaxLevel 30.
    /// </summary>
    public static int MaxLevel {
        get { return s_LevelData.Count; }
    }

    /// <summary>
    /// Appends without clearing rewards, keeping the order in which Load read the pairs; the same
    /// goes for the unlock-item getter below.
    /// </summary>
    public void GetLevelupProductRewards(List<RewardPair> rewards) {
        rewards.AddRange(m_LevelupProductRewards);
    }

    public void GetLevelupUnlockItemRewards(List<RewardPair> rewards) {
        rewards.AddRange(m_LevelupUnlockItemRewards);
    }

    /// <summary>
    /// Level 1 maps to index 0. When TryGetElementAt finds nothing at level - 1, as for level 0, it
    /// logs and returns null.
    /// </summary>
    public static PlayerLevelStaticData Get(int level) {
        PlayerLevelStaticData result = null;
        if (!s_LevelData.TryGetElementAt(level - 1, out result)) {
            Debug.LogWarning("Missing player level data = " + level);

            return null;
        }

        return result;
    }

    /// <summary>
    /// Returns the lowest level whose unlockFloor matches, or null without a warning. Because a
    /// missing unlock_floor loads as 0, asking for floor 0 matches the first such level.
    /// </summary>
    public static PlayerLevelStaticData GetByNextUnlockFloor(int nextFloor) {
        var result = s_LevelData.Where(x => x.unlockFloor == nextFloor).FirstOrDefault();

        return result;
    }

    /// <summary>
    /// Appends to whatever is already loaded, so a second file must continue the id sequence where
    /// the first one ended.
    /// </summary>
    public static void Load(string filename) {
        
        var rows = CSVReader.ReadRows(filename);
        for (int i = 0, n = rows.Count; n > i; ++i) {
            var rec = rows[i];
            int id = rec.GetAs("id", 0);
            // With 3 levels loaded, the next row must have id 4. Any other id, including 0 from a
            // missing column, stops the whole load rather than skipping the row, leaving MaxLevel
            // at 3.
            if (id != s_LevelData.Count + 1) {
                Debug.LogWarning(string.Format("Invalid level id [{0}] for row = {1}.", id, i+1));
                break;
            }
            
            
            //Generic player data
            int xp = rec.GetAs("xp", 0);

            int rewardSoft1Currency = rec.GetAs("reward_soft_currency1", 0);
            int rewardPremiumCurrency = rec.GetAs("reward_premium_currency", 0);

            //Floor
            int unlockFloor = rec.GetAs("unlock_floor", 0);
            int unlockFloorCost = rec.GetAs("floor_cost_soft_currency1", 0);
            int unlockFloorReward = rec.GetAs("floor_reward_xp", 0);
            int unlockFloorRequiredStar = rec.GetAs("floor_require_star", 0);

            //max star
            int maxStar = rec.GetAs("max_room_star", 0);

            //guest telegram
            int telegramAppearIntervalSeconds = rec.GetAs("telegram_appear_interval", 0);
            int telegramDecayIntervalSeconds = rec.GetAs("telegram_decay_interval", 0);
            int telegramMaxCount = rec.GetAs("max_telegram_count", 0);

            //Deco style
            int maxDecoStyleValue = rec.GetAs("max_deco_style_value", 0);

            int orderDeleteTimeSeconds = rec.GetAs("order_delete_time", 0);
            int orderRefreshTimeSeconds = rec.GetAs("order_refresh_time", 0);

            int rewardFriendCurrencyMin = rec.GetAs("fc_min", 0);
            int rewardFriendCurrencyMax = rec.GetAs("fc_max", 0);

            // Item1 of each pair becomes the reward typeId and Item2 its amount in the loops
            // below.
            var productRewardPair = CollectionUtils.GetQtyPairsFromRecord(rec, "reward_product", 1, "_qty");
            var unlockItemRewardPair = CollectionUtils.GetQtyPairsFromRecord(rec, "reward_unlock_item", 1, "_qty");
            
            PlayerLevelStaticData data = new PlayerLevelStaticData(id, xp,
                rewardSoft1Currency, rewardPremiumCurrency,

                unlockFloor, unlockFloorCost, unlockFloorReward, unlockFloorRequiredStar,
                maxStar, 
                telegramAppearIntervalSeconds, telegramDecayIntervalSeconds, telegramMaxCount, 
                maxDecoStyleValue,
                orderDeleteTimeSeconds, orderRefreshTimeSeconds,
                rewardFriendCurrencyMin, rewardFriendCurrencyMax);

            // Copies the pairs in the order returned, which is the order the getters later expose.
            foreach (var productUnit in productRewardPair) {
                RewardPair mill;
                mill.typeId = productUnit.Item1;
                mill.amount = productUnit.Item2;
                data.m_LevelupProductRewards.Add(mill);
            }

            foreach (var unitUnit in unlockItemRewardPair) {
                RewardPair unit;
                unit.typeId = unitUnit.Item1;
                unit.amount = unitUnit.Item2;
                data.m_LevelupUnlockItemRewards.Add(unit);
            }

            // Added only after the row is fully built, so Count, and with it the next expected id,
            // grows one whole row at a time.
            s_LevelData.Add(data);
        }
    }
}
