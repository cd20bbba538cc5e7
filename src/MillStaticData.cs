/*
 * Holds read-only mill definitions in a shared dictionary keyed by a uint that packs category and
 * typeId. Load turns table rows for one category into instances and stores them under
 * MakeUniqueId, and Get and GetByUniqueId later fetch them with that same key. Each instance also
 * keeps up to MAX_PRODUCT product ids from its row. Lookups find only what earlier Load calls have
 * stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using CollectionExtensions;

[Serializable]
public class MillStaticData {
    /// <summary>
    /// Byte-sized so that every value, including Invalid at 255, fits the top 8 bits that
    /// MakeUniqueId reserves for the category.
    /// </summary>
    public enum Category : byte {
        Base = 0,
        Serial = 1,
        Parallel = 2,

        Max = 3,
        Invalid = 0b11111111
    }

    public const int MAX_PRODUCT = 12;
    /// <summary>
    /// Shared by all lookups and filled only by Load; it is never cleared, so loading several
    /// categories accumulates entries.
    /// </summary>
    private static Dictionary<uint, MillStaticData> s_Data = new Dictionary<uint, MillStaticData>();
    /// <summary>
    /// Placeholder with category Invalid, typeId 0 and empty strings; it is never stored in s_Data.
    /// </summary>
    public static readonly MillStaticData Empty = new MillStaticData();

    public MillStaticData() : this(Category.Invalid, 0, string.Empty, 0, 0, 0, 0, string.Empty, string.Empty) { }

    /// <summary>
    /// Slot p holds the "product{p+1}" column; 0 or a negative value marks an empty slot.
    /// </summary>
    private int[] m_Products = new int[MAX_PRODUCT];

    public MillStaticData(Category category, int typeId,
        string nameKey,
        int costSoftCurrency, int unlockDurationSeconds, int unlockLevel, int xpBuildReward,
        string buildingPrefabName,
        string iconName){

        this.category = category;
        this.typeId = typeId;
        this.nameKey = nameKey;
        this.costSoftCurrency = costSoftCurrency;
        this.unlockDurationSeconds = unlockDurationSeconds;
        this.unlockLevel = unlockLevel;
        this.xpBuildReward = xpBuildReward;
        this.buildingPrefabName = buildingPrefabName;
        this.iconName = iconName;
    }

    public Category category { get; private set; }

    public int typeId { get; private set; }

    public string nameKey { get; private set; }

    public int costSoftCurrency { get; private set; }

    public int unlockDurationSeconds { get; private set; }

    public int unlockLevel { get; private set; }

    public int xpBuildReward { get; private set; }

    public string buildingPrefabName { get; private set; }

    public string iconName { get; private set; }

    /// <summary>
    /// Unique id contains category and id pair
    /// </summary>
    public uint GetUniqueId() {
        return MakeUniqueId(category, typeId);
    }

    /// <summary>
    /// Gives each category its own numeric band: Base keeps typeId, Parallel adds 1000 and Serial
    /// adds 2000, so Serial 7 gives 2007. The bands stay apart only while typeId is below 1000.
    /// Invalid and Max give 0.
    /// </summary>
    public int GetTrackingID() {
        switch (category) {
            case Category.Base:
                return typeId;
            case Category.Parallel:
                return 1000 + typeId;
            case Category.Serial:
                return 2000 + typeId;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Appends to output without clearing it, in slot order, and skips empty slots.
    /// </summary>
    public void GetProductIds(List<int> output) {
        output.AddRange(m_Products.Where(id => id > 0));
    }

    /// <summary>
    /// On a miss it logs and returns null, not Empty, so callers must check for null.
    /// </summary>
    public static MillStaticData GetByUniqueId(uint uid) {
        MillStaticData data = null;
        if (!s_Data.TryGetValue(uid, out data)) {
            Debug.LogWarning(string.Format("Invalid uid = {0}.", uid));
            return null;
        }

        return data;
    }

    public static MillStaticData Get(Category category, int typeId) {
        MillStaticData data = null;
        
        uint keyPair = MakeUniqueId(category, typeId);

        if (!s_Data.TryGetValue(keyPair, out data)) {
            Debug.LogWarning(string.Format("Invalid key pair = [{0}, {1}]", category, typeId));
            return null;
        }

        return data;
    }

    /// <summary>
    /// Builds a new list on every call; GetAllNonAlloc below instead appends into a list the caller
    /// reuses.
    /// </summary>
    public static List<MillStaticData> GetAll() {
        return s_Data.Values.ToList();
    }

    public static void GetAllNonAlloc(List<MillStaticData> outputList) {
        outputList.AddRange(s_Data.Values);
    }

    /// <summary>
    /// Puts the category in bits 24–31 and the low 24 bits of typeId below it. For example, Serial
    /// (1) with typeId 5 gives 0x01000005. typeIds that differ only above bit 23 give the same key.
    /// </summary>
    public static uint MakeUniqueId(Category category, int typeId) {
        return (uint)(byte)category << 24 | (uint)(typeId & 0xFFFFFF);
    }

    /// <summary>
    /// Rows whose id is missing or not positive are skipped. A missing unlock_level becomes 1, and
    /// other missing numbers become 0. A repeated key replaces the earlier entry.
    /// </summary>
    public static void Load(Category category, List<Dictionary<string, object>> rows) {
        for (int i = 0, n = rows.Count; n > i; ++i) {
            var rec = rows[i];
            int id = rec.GetAs("id", 0);
            if (0 >= id)
                continue;
            
            int typeId = id;
            string nameKey = rec.GetAs("text_key", string.Empty);
            int costSoftCurrency = rec.GetAs("cost_soft_currency1", 0);
            int unlockTime = rec.GetAs("time", 0);
            int unlockLevel = rec.GetAs("unlock_level", 1);
            int xpReward = rec.GetAs("xp", 0);
            string prefabName = rec.GetAs("prefab_name", string.Empty);
            string iconName = rec.GetAs("icon_name", string.Empty);

            MillStaticData data = new MillStaticData(category, typeId,
                nameKey,
                costSoftCurrency, unlockTime, unlockLevel, xpReward,
                prefabName,
                iconName
            );

            // Reads the columns product1 through product12; a missing column stores 0, which is an
            // empty slot.
            for (int p = 0; MAX_PRODUCT > p; ++p) {
                string productId = "product" + (p + 1);
                data.m_Products[p] = rec.GetAs(productId, 0);
            }

            uint uniqueId = MakeUniqueId(category, typeId);
            s_Data[uniqueId] = data;
        }
    }
}
