/*
 * Holds room definitions keyed by room id, each with a list of per-level data in which the list
 * index equals the room level. Load reads one row per room level and requires each room's levels
 * to appear in order starting at 1. Index 0 of both the level list and the star-point list is a
 * placeholder that Load adds first. The star point values, one per level, act as thresholds for
 * turning a decoration total into a fractional star rating. Rating numbers map to localized names
 * through TextManager.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using CollectionExtensions;

[Serializable]
public class RoomStaticData {
    public const int MAX_STAR = 5; //0 --5

    private static Dictionary<int, RoomStaticData> s_Data = new Dictionary<int, RoomStaticData>();
    /// <summary>
    /// Get returns this on a miss instead of null; its lists are empty.
    /// </summary>
    public static readonly RoomStaticData Empty = new RoomStaticData();

    private RoomStaticData() : this(0, 0, 0, string.Empty) { }

    public RoomStaticData(int roomId, int unlockLevel, int unlockCost, string nameKey) {
        this.roomId = roomId;
        this.unlockLevel = unlockLevel;
        this.unlockCost = unlockCost;
        this.nameKey = nameKey;
    }

    /// <summary>
    /// Index 0 is a placeholder LevelData with a null room, so real data starts at level 1.
    /// </summary>
    private List<LevelData> m_LevelData = new List<LevelData>();
    /// <summary>
    /// Index 0 is a placeholder 0, followed by each level's star_rating_value in level order.
    /// </summary>
    private List<int> m_StarPointValues = new List<int>();

    public int roomId { get; private set; }

    public int unlockLevel { get; private set; }

    public int unlockCost { get; private set; }

    public string nameKey { get; private set; }

    /// <summary>
    /// Subtracts the placeholder: a room with levels 1–5 gives 5. Empty gives -1 because its lists
    /// are empty.
    /// </summary>
    public int MaxLevel {
        get { return m_LevelData.Count - 1; }
    }

    /// <summary>
    /// Returns a new array, so callers cannot change the stored thresholds.
    /// </summary>
    public int[] GetStarPointValues() {
        return m_StarPointValues.ToArray();
    }

    /// <summary>
    /// Level 0 returns the placeholder, not Empty. When TryGetElementAt finds nothing, it logs and
    /// returns LevelData.Empty.
    /// </summary>
    public LevelData GetLevelData(int level) {
        LevelData data = null;
        if (!m_LevelData.TryGetElementAt<LevelData>(level, out data)) {
            Debug.LogWarning("Invalid level = " + level);
            return LevelData.Empty;
        }
        
        return data;
    }

    /// <summary>
    /// Needs exactly 6 thresholds, the placeholder plus five level rows, in ascending order. The
    /// value is capped at the last threshold, and the method interpolates between the first
    /// threshold at or above it and the one before. For example, with [0,10,30,60,100,150] and a
    /// value of 45: i=3, giving 2 + (45-30)/(60-30) = 2.5. Any value of 150 or more gives 5.
    /// </summary>
    public float GetStarRatingFromTotalDecoPoint(int value) {
        int[] thresholds = GetStarPointValues();
        if (!Grand.Util.Assert.IsTrue(thresholds != null && 6 == thresholds.Length, "Invalid values."))
            return 0f;

       
        int[] sPointsChartSortedAsc = thresholds;
        int tops = sPointsChartSortedAsc.Length - 1;
        int maxPoint = Mathf.Min(value, sPointsChartSortedAsc[tops]);

        float result = 0;
        for (int i = 1; i <= tops; ++i) {
            if (sPointsChartSortedAsc[i] >= maxPoint) {
                int tmpValue1 = sPointsChartSortedAsc[i];
                int tmpValue2 = sPointsChartSortedAsc[i - 1];
                result = (i - 1) + (((float)(maxPoint - tmpValue2)) / ((float)(tmpValue1 - tmpValue2)));
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// A miss logs and returns Empty rather than null.
    /// </summary>
    public static RoomStaticData Get(int roomId) {
        RoomStaticData data = null;
        if (!s_Data.TryGetValue(roomId, out data)) {
            Debug.LogWarning("Invalid room id = " + roomId);
            return Empty;
        }

        return data;
    }

    /// <summary>
    /// Builds a new list on every call.
    /// </summary>
    public static List<RoomStaticData> GetAll() {
        return s_Data.Values.ToList();
    }

    /// <summary>
    /// The room's nameKey, unlockLevel and unlockCost come from the first row seen for that room;
    /// later rows only add levels. unlockCost reads the same upgrade_cost column as that row's
    /// level upgradeCost. Rows whose room_id is not positive are skipped.
    /// </summary>
    public static void Load(List<Dictionary<string, object>> rows) {
        
        for(int i = 0, n = rows.Count; n>i; ++i) {
            var rec = rows[i];
            int roomId = rec.GetAs("room_id", 0);
            if (0 >= roomId)
                continue;
            
            string nameKey = rec.GetAs("text_name", string.Empty);
            int level = rec.GetAs("room_level", 1);
            int unlockLevel = rec.GetAs("unlock_level", 1);
            int unlockCost = rec.GetAs("upgrade_cost", int.MaxValue);

            RoomStaticData data = null;
            // The first row for a room creates it and adds the index-0 placeholders, so the first
            // real level lands at index 1.
            if(!s_Data.TryGetValue(roomId, out data)) {
                data = new RoomStaticData(roomId, unlockLevel, unlockCost, nameKey);

                //Initialize at default but it will be discarded 
                data.m_StarPointValues.Add(0);
                data.m_LevelData.Add(new LevelData());

                s_Data.Add(roomId, data);
            }
            
            if(data == null) {
                Debug.LogWarning("Missing room data with id = " + roomId);
                continue;
            }

            // A room with levels 1 and 2 loaded has a Count of 3, so its next row must have
            // room_level 3. A mismatch stops the whole load, leaving every later row unread.
            int currentCount = data.m_LevelData.Count;
            if (currentCount != level) {
                Debug.LogWarning("Missing data for room level = " + currentCount);
                break;
            }

            // A missing upgrade_cost becomes int.MaxValue; star_rating_value and furniture_cap
            // default to 1.
            int upgradeUnlockLevel = rec.GetAs("upgrade_unlock_level", 1);
            int upgradeCost = rec.GetAs("upgrade_cost", int.MaxValue);
            int rewardXp = rec.GetAs("xp", 0);
            int starRating = rec.GetAs("star_rating_value", 1);
            int furnitureCap = rec.GetAs("furniture_cap", 1);

            LevelData levelData = new LevelData(data, level, upgradeUnlockLevel, upgradeCost, rewardXp, furnitureCap);
            data.m_StarPointValues.Add(starRating);
            data.m_LevelData.Add(levelData);
        }
    }

    /// <summary>
    /// Ratings 1–5 map to room_standard_1 through room_standard_5; 0 or any other value gives an
    /// empty string.
    /// </summary>
    public static string GetRoomStandardNameByRating(int rating) {
        string standard = string.Empty;

        switch (rating) {
            case 0:
                break;
            case 1:
                standard = TextManager.Instance.GetText("room_standard_1");
                break;
            case 2:
                standard = TextManager.Instance.GetText("room_standard_2");
                break;
            case 3:
                standard = TextManager.Instance.GetText("room_standard_3");
                break;
            case 4:
                standard = TextManager.Instance.GetText("room_standard_4");
                break;
            case 5:
                standard = TextManager.Instance.GetText("room_standard_5");
                break;
            default:
                break;
        }

        return standard;
    }

    /// <summary>
    /// Ratings 1–4 share the room text, 5 uses the suite text, and anything else gives an empty
    /// string.
    /// </summary>
    public static string GetRoomStandardTypeNameByRating(int rating) {
        string standardType = string.Empty;
        switch (rating) {
            case 0:
                break;
            case 1:
            case 2:
            case 3:
            case 4:
                standardType = TextManager.Instance.GetText("room_standard_room");
                break;
            case 5:
                standardType = TextManager.Instance.GetText("room_standard_suite");
                break;
            default:
                break;
        }

        return standardType;
    }

    /// <summary>
    /// One level of one room, holding a reference back to its room. Empty and the Load placeholder
    /// have a null room and all-zero values.
    /// </summary>
    public class LevelData {
        public static readonly LevelData Empty = new LevelData();

        public LevelData() { }

        public LevelData(RoomStaticData room, int level, int upgradeUnlockLevel, int upgradeCost, int upgradeRewardXp, int furnitureCap) {
                
            this.room = room;
            this.level = level;
            this.upgradeUnlockLevel = upgradeUnlockLevel;
            this.upgradeCost = upgradeCost;
            this.upgradeRewardXp = upgradeRewardXp;
            this.furnitureCap = furnitureCap;
        }

        public RoomStaticData room { get; private set; }

        public int level { get; private set; }

        public int upgradeUnlockLevel { get; private set; }

        public int upgradeCost { get; private set; }

        public int upgradeRewardXp { get; private set; }

        public int furnitureCap { get; private set; }

        public override string ToString() {
            return string.Format("[LevelData: room={0}, level={1}, upgradeUnlockLevel={2}, upgradeCost={3}, upgradeRewardXp={4}, furnitureCap={5}]",
                                 room, level, upgradeUnlockLevel, upgradeCost, upgradeRewardXp, furnitureCap);
        }
    }
}
