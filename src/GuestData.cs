/*
 * Keeps each unlocked guest's progress (level, collected fragment pieces, fragment inventory,
 * visit and order counters) in a static dictionary keyed by guest id, each entry paired with
 * read-only design data. New unlocks a guest and Load rebuilds entries from a persisted proxy
 * container. The mutating instance methods end by calling the static Save, which writes the whole
 * dictionary at once. Fragment pieces live in a 32-byte bitset that JSON sees as a Base64 string.
 * StaticInit clears the dictionary and subscribes to player level-ups, which reset every guest's
 * fixed-order counter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The static guest data represents the root structure of guest being served by meta game but
/// it is specified in the design files by guest static data which is loaded from the files (only read)
/// </summary>
[System.Serializable]
public class GuestData
{
    /// <summary>
    /// Used by Json.NET, which fills the private setters through the JsonProperty attributes;
    /// staticData stays GuestStaticData.Empty and the bitset stays 32 zero bytes unless Fragments
    /// is set.
    /// </summary>
    [JsonConstructor]
    private GuestData()
    {
    }

    public GuestData(GuestStaticData staticData, int level, byte[] fragments,
        bool isNew, int fragmentInventoryCount, int visitCount, int orderServedSinceLastBonus, int fixedOrdersUsed)
    {
        this.staticData = staticData;
        // The id comes from the design data, not from the dictionary key the caller uses.
        this.guestId = staticData.guestId;
        this.level = level;
        this.isNew = isNew;
        this.fragmentInventoryCount = fragmentInventoryCount;
        this.visitCount = visitCount;
        this.orderServedSinceLastBonus = orderServedSinceLastBonus;
        this.fixedOrdersUsed = fixedOrdersUsed;
        
        // Copies at most 32 bytes; shorter input leaves the tail zero and longer input is cut off,
        // so the empty DEFAULT_FRAGMENTS gives a guest with no pieces; fragments must not be null.
        Array.Copy(fragments, m_Pieces, Mathf.Min(fragments.Length, MAX_FRAGMENT_BLOB_SIZE));
    }

    #region Property

    [JsonProperty()]
    public int guestId { get; private set; }

    [JsonProperty()]
    public int level  { get; private set; }

    [JsonProperty()]
    public bool isNew { get; set; }

    [JsonProperty()]
    public int fragmentInventoryCount { get; private set; }

    [JsonProperty()]
    public int visitCount { get; private set; }

    [JsonProperty()]
    public int orderServedSinceLastBonus { get; private set; }

    [JsonProperty()]
    public int fixedOrdersUsed { get; private set; }

    /// <summary>
    /// Serialized form of the bitset: 32 bytes encode to a 44-character Base64 string, and the
    /// setter replaces the buffer with whatever the string decodes to.
    /// </summary>
    [JsonProperty()]
    public string Fragments 
    { 
        get { return Convert.ToBase64String(m_Pieces); }
        set { m_Pieces = Convert.FromBase64String(value); }
    }

    #endregion

    public const int WRITINGTON_GUEST_ID = 1;
    public const int SCHROEDINGER_GUEST_ID = 2;
    public const int BARONESS_GUEST_ID = 3;

    /// <summary>
    /// Replaces each event with an empty delegate, dropping every subscriber while keeping the
    /// events callable without a null check.
    /// </summary>
    [StaticClean()]
    public static void StaticClean()
    {
        OnNewGuestUnlocked = delegate { };
        OnNewGuestFragment = delegate { };
        OnGuestLevelUp = delegate { };
    }

    [StaticInit(100)]
    public static void StaticInit()
    {
        s_GuestData.Clear();

        // Removing before adding keeps the handler registered once even when StaticInit runs
        // repeatedly.
        ProgressionModel.Instance.OnLevelUpdate -= OnPlayerLevelUp;
        ProgressionModel.Instance.OnLevelUpdate += OnPlayerLevelUp;        
    }
    
    /// <summary>
    /// Resets every guest's fixed-order counter when the player levels up; each reset calls Save,
    /// so N guests trigger N full writes.
    /// </summary>
    private static void OnPlayerLevelUp(int levelId, int rewardSoft1Currency, int rewardSoft2Currency, int rewardHardCurrency)
    {
        foreach (var kvp in s_GuestData)
            kvp.Value.FixedOrdersUsed(0);
    }

    // Guest Data Events
    public static event Action<GuestData> OnNewGuestUnlocked = delegate { };
    public static event Action<GuestData> OnNewGuestFragment = delegate { };
    public static event Action<GuestData> OnGuestLevelUp = delegate { };

    public static int Count { get { return s_GuestData.Count; }}

    /// <summary>
    /// Does nothing at MaxLevel; otherwise advances one level, wipes all collected pieces for the
    /// next chapter, saves, and only then notifies listeners.
    /// </summary>
    public void LevelUp()
    {
        if(this.staticData.MaxLevel <= this.level) return;
        this.level++;
        System.Array.Clear(m_Pieces, 0, MAX_FRAGMENT_BLOB_SIZE);

        Save();
        OnGuestLevelUp(this);
    }

    public void Visit()
    {
        this.visitCount++;
        Save();
    }

    /// <summary>
    /// Overwrites the counter with count rather than adding to it.
    /// </summary>
    public void ordersServed(int count)
    {
        this.orderServedSinceLastBonus = count;
        Save();
    }

    public void FixedOrdersUsed(int count)
    {
        this.fixedOrdersUsed = count;
        Save();
    }

    /// <summary>
    /// The event fires only for a positive amount and before the count changes, so listeners still
    /// see the old count.
    /// </summary>
    public void AddFragmentInventory(int amount)
    {
        int newFragmentInventoryCount = this.fragmentInventoryCount + amount;
        if (newFragmentInventoryCount > this.fragmentInventoryCount)
        {
            OnNewGuestFragment(this);
        }
        // Floors the result at zero, e.g. count 5 with amount -8 gives -3, stored as 0.
        this.fragmentInventoryCount = Mathf.Clamp(newFragmentInventoryCount, 0, int.MaxValue);
        Save();
    }

    /// <summary>
    /// A zero or negative amount is always satisfied.
    /// </summary>
    public bool HasFragmentInventory(int amount)
    {
        return amount <= this.fragmentInventoryCount;
    }

    /// <summary>
    /// Floors at zero instead of failing, e.g. 3 minus 5 stores 0.
    /// </summary>
    public void UseFragmentInventory(int amount)
    {
        int newFragmentInventoryCount = this.fragmentInventoryCount - amount;
        this.fragmentInventoryCount = Mathf.Max(0, newFragmentInventoryCount);
        Save();
    }
    
    public bool HasCompletedChapter(int photoLevel)
    {
        return photoLevel <= this.level;
    }

    public bool HasCompletedFragments(int photoLevel)
    {
        // Returns false when the design data has no entry for photoLevel. The comparison uses
        // GetFragmentCount, whose multiplier comes from level + 1, not from photoLevel.
        var levelData = this.staticData.GetLevelData(photoLevel);
        if(null == levelData)
        {
            return false;
        }
        if(this.GetFragmentCount() < levelData.fragmentTotalCount)
        {
            return false;
        }
        return true;
    }

    /// <summary>Get the fragment count worth value</summary>
    public int GetFragmentCount()
    {
        // The multiplier defaults to 1 when there is no data for the next level, as at max level;
        // e.g. 5 pieces with multiplier 3 are worth 15.
        int multi = 1;
        GuestLevelStaticData gLevelData = this.staticData.GetLevelData(this.level+1);
        if(null != gLevelData)
        {
            multi = gLevelData.fragmentMultiplier;
        }
        return this.GetPiecesCount() * multi;
    }

    /// <summary>Get the number of fragments this guest has</summary>
    public int GetPiecesCount()
    {
        // Counts set bits across all 32 bytes, so the result ranges from 0 to 256.
        return m_Pieces.Sum(MathUtils.NumberOfSetBits);
    }
    
    public void SetPiece(int pieceId, bool value)
    {
        // Valid piece ids are 0 to 255, one per bit of the 32-byte buffer.
        if(0 > pieceId || MAX_FRAGMENT_COUNT <= pieceId) {
            Debug.LogWarning("Index out of range = " + pieceId);
            return;
            }
        // For example, piece 13 maps to byte 1, bit 5 (mask 0x20).
        int byteIndex = pieceId >> 3;
        int bitIndex = pieceId % 8;
        if(value) { m_Pieces[byteIndex] |= (byte)(1 << bitIndex); }
        else { m_Pieces[byteIndex] &= (byte)~(1 << bitIndex); }
        
        // Saves even when the bit already held the requested value.
        Save();
    }
    
    public bool HasPiece(int pieceId)
    {
        if(0 > pieceId || MAX_FRAGMENT_COUNT <= pieceId) {
            Debug.LogWarning("Index out of range = " + pieceId);
            return false;
            }
        // Same byte and bit mapping as SetPiece.
        int byteIndex = pieceId >> 3;
        int bitIndex = pieceId % 8;
        return (0 != (m_Pieces[byteIndex] & (byte)(1 << bitIndex)));
    }
    
    private void Debug_PrintFragments()
    {
        // Runs each byte through MathUtils.ReverseBits and prints it as 8 binary digits, with
        // bytes separated by spaces.
        string blob = string.Join(" ", m_Pieces.Select( x => Convert.ToString(MathUtils.ReverseBits(x), 2).PadLeft(8, '0') ).ToArray());
        Debug.Log("Fragments = " + blob);        
    }

    /// <summary>
    /// MAX_FRAGMENT_BLOB_SIZE * 8 must equal MAX_FRAGMENT_COUNT for the range checks in SetPiece
    /// and HasPiece to match the buffer.
    /// </summary>
    private const int MAX_FRAGMENT_BLOB_SIZE = 32;
    
    private const int MAX_FRAGMENT_COUNT = 256;

    private byte[] m_Pieces = new byte[MAX_FRAGMENT_BLOB_SIZE];    // Fragments

    // Shared read-only static data
    [JsonIgnore]
    public readonly GuestStaticData staticData = GuestStaticData.Empty;

    // --- Database

    public static GuestData Get(int guestId)
    {
        GuestData result = null;
        if(!s_GuestData.TryGetValue(guestId, out result))
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return null;
        }
        return result;
    }

    public static List<GuestData> GetAll()
    {
        // Builds a new list on every call; GetAllNonAlloc below fills a list the caller keeps
        // instead.
        return s_GuestData.Values.ToList();
    }

    public static void GetAllNonAlloc(List<GuestData> outputList)
    {
        outputList.Clear();
        outputList.AddRange(s_GuestData.Values);
    }

    /// <summary>
    /// Rejects duplicates and ids without design data. The new guest starts at level 0 with no
    /// pieces and is flagged new. It is added to the dictionary before the event fires, so handlers
    /// can Get it. It is not saved here, only by the next Save.
    /// </summary>
    public static GuestData New(int guestId)
    {
        if(s_GuestData.ContainsKey(guestId))
        {
            Debug.LogWarning("Existing guest id = " + guestId);
            return null;
        }

        GuestStaticData staticData = GuestStaticData.Get(guestId);
        if(null == staticData)
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return null;
        }
        var newObj = new GuestData(staticData, 0, DEFAULT_FRAGMENTS, isNew:true, fragmentInventoryCount:0,visitCount:0, orderServedSinceLastBonus:0,fixedOrdersUsed:0);
        s_GuestData.Add(guestId, newObj);
        
        OnNewGuestUnlocked(newObj);
        return newObj;
    }

    private static readonly string GUEST_DATA_FILE_NAME = "GuestData";

    private static Dictionary<int, GuestData> s_GuestData = new SerializableDictionary<int,GuestData>();

    private static readonly byte[] DEFAULT_FRAGMENTS = new byte[0];

    /// <summary>
    /// Does not clear the dictionary first, and raises no unlock events. Each saved guest
    /// overwrites any entry with the same id, and entries absent from the file remain.
    /// </summary>
    public static void Load()
    {
        var loadProxyContainer = new GuestDataSerializationProxyContainer();
        Persister.Load(GUEST_DATA_FILE_NAME, loadProxyContainer);

        foreach (var loadSave in loadProxyContainer.guestData)
        {
            int guestId = loadSave.Key;
            // Skips ids of zero or below, as well as ids without design data further down.
            if(0 >= guestId)
            {
                Debug.LogWarning("Invalid guest id = " + guestId);
                continue;
            }
            var level = loadSave.Value.level;
            // Decoded again here because the constructor truncates the bytes to the 32-byte
            // buffer.
            var fragments = System.Convert.FromBase64String(loadSave.Value.Fragments);
            var isNew = loadSave.Value.isNew;
            var fragmentInventoryCount = loadSave.Value.fragmentInventoryCount;
            var visitCount = loadSave.Value.visitCount;
            var orderServedSinceLastBonus = loadSave.Value.orderServedSinceLastBonus;
            var fixedOrdersUsed = loadSave.Value.fixedOrdersUsed;
            
            GuestStaticData staticData = GuestStaticData.Get(guestId);
            if(null == staticData) {
                Debug.LogWarning("Invalid guest id = " + guestId);
                continue;
                }
            var newObj = new GuestData(staticData, level, fragments, isNew, fragmentInventoryCount, visitCount, orderServedSinceLastBonus, fixedOrdersUsed);
            s_GuestData[guestId] = newObj;
        }
    }
    
    /// <summary>
    /// Wraps the entire dictionary, so a change to one guest rewrites every guest; loading reads
    /// the same file name through Persister.Load.
    /// </summary>
    public static void Save()
    {
        var saveProxyContainer = new GuestDataSerializationProxyContainer(s_GuestData);
        PlayerDataManager.instance.Save(GUEST_DATA_FILE_NAME, saveProxyContainer);
    }
    
    // --- Basic Queries
    
    public static bool IsGuestUnlocked(int guestId)
    {
        // A guest counts as unlocked exactly when New or Load has put it in the dictionary.
        return s_GuestData.ContainsKey(guestId);
    }

        public bool IsEnoughFragmentsToCompleteNextPhoto()
        {
            if (this.level >= this.staticData.MaxLevel)
                return false;

            var levelData = this.staticData.GetLevelData(this.level + 1);
            if ((null == levelData))
            {
                Debug.LogWarning("Invalid guest level data");
                return false;
            }

            // The shortfall is in weighted units but is checked against raw inventory; e.g. total
            // 20 with 4 pieces x3 = 12 needs 8. A zero or negative shortfall is always enough.
            int required = levelData.fragmentTotalCount - this.GetFragmentCount();
            return this.HasFragmentInventory(required);
        }
}
