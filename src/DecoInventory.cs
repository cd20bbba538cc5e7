/*
 * Tracks how many of each decoration type id are owned (total) and how many are placed (used),
 * plus which guest decorations are unlocked, and saves both through PlayerDataManager. Each
 * inventory change goes through UpdateDB, which saves and then raises InventoryUpdated. Lookups
 * use the unlocked HashSet, but only the list is marked for cloud serialization. Save copies the
 * set into the list, and Load rebuilds the set from the list. StaticInit must create the instance
 * before Instance is read, and StaticClean sets it back to null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class DecoInventory {
    private static DecoInventory instance;

    [Persister.CloudSerialized]
    [SerializeField] public Dictionary<int, ItemInfo> inventory = new Dictionary<int, ItemInfo>();
    
    public static readonly string DECO_INVENTORY_FILE_NAME = "DecoInventory";
    
    [Persister.CloudSerialized]
    private List<int> m_UnlockedGuestDecoList = new List<int>();
    /// <summary>
    /// Not serialized itself; after a load it is refilled from m_UnlockedGuestDecoList by
    /// OnAfterDeserialized.
    /// </summary>
    private HashSet<int> m_UnlockedGuestDecoSet = new HashSet<int>();

    public static DecoInventory Instance {
        get { return instance; }
    }
    
    public delegate void update();
    public event update InventoryUpdated;

    public bool HasUnlockedGuestDeco(int typeId) {
        return m_UnlockedGuestDecoSet.Contains(typeId);
    }

    /// <summary>
    /// Adding an id that is already present leaves the set unchanged but still saves. Unlocks never
    /// raise InventoryUpdated.
    /// </summary>
    public void UnlockGuestDeco(int typeId) {
        m_UnlockedGuestDecoSet.Add(typeId);
        Save();
    }

    public void UnlockGuestDecoRange(IEnumerable<int> typeIds) {
        m_UnlockedGuestDecoSet.UnionWith(typeIds);
        Save();
    }

    [StaticClean]
    public static void StaticClean() {
        instance = null;
    }

    [StaticInit(200)]
    public static void StaticInit() {
        instance = new DecoInventory();
    }
    
    /// <summary>
    /// A missing id starts at total 0 and used 0. Example: an entry at 2/1 after AddDeco(id, 3,
    /// true) becomes 5/4. With useNow false it becomes 5/1.
    /// </summary>
    public void AddDeco(int id, int count = 1, bool useNow = false) { 
        ItemInfo itemInfo;
        if (!inventory.TryGetValue(id, out itemInfo)) {
            itemInfo.total = itemInfo.used = 0;
        }

        int newTotal = itemInfo.total + count;
        int newUsed = itemInfo.used;

        if (useNow) {
            newUsed += count;
        }

        itemInfo.total = newTotal;
        itemInfo.used = newUsed;
        inventory[id] = itemInfo;
        UpdateDB(id);
    } 
    
    /// <summary>
    /// Rejects the call if used would exceed total. Example: an entry at 3/3 with UseDeco(id) gives
    /// 4 &gt; 3, which logs a warning and changes nothing.
    /// </summary>
    public void UseDeco(int id, int count = 1) {   
        ItemInfo itemInfo;
        if (!inventory.TryGetValue(id, out itemInfo)) {
            Debug.LogWarning("Trying to use non existent deco with id = " + id);
            return;
        }

        int total = itemInfo.total;
        int newUsed = itemInfo.used + count;

        if (total < newUsed) {
            Debug.LogWarning(string.Format("Trying to use deco id={0}, but used({1}) > total({2}).", id, newUsed, total));
            return;
        }

        itemInfo.total = total;
        itemInfo.used = newUsed;
        inventory[id] = itemInfo;
        UpdateDB(id);
    }
    
    /// <summary>
    /// Returns placed items to the free pool and leaves total alone. Example: used 2 with
    /// RecycleDeco(id, 3) gives -1, which is rejected.
    /// </summary>
    public void RecycleDeco(int id, int count = 1) { 
        ItemInfo itemInfo;
        if (!inventory.TryGetValue(id, out itemInfo)) {
            Debug.LogWarning("Trying to recycle non existent deco with id" + id);
            return;
        }

        int newUsed = itemInfo.used - count;
        if (0 > newUsed) {
            Debug.LogWarning(string.Format("Trying to recycle deco id={0} but used({1}) < 0", id, newUsed));
            return;
        }

        itemInfo.used = newUsed;
        inventory[id] = itemInfo;
        UpdateDB(id);
    } 
    
    /// <summary>
    /// An unknown id returns the default ItemInfo (0/0), so GetTotalCount and GetInventoryCount
    /// return 0 for it.
    /// </summary>
    public ItemInfo Quantity(int id) { 
        ItemInfo itemInfo;
        inventory.TryGetValue(id, out itemInfo);
        return itemInfo;
    }
	
	public int GetTotalCount(int typeId) {
		ItemInfo itemInfo = Quantity(typeId);
		return itemInfo.total;
	}

	public int GetInventoryCount(int typeId) {
		ItemInfo itemInfo = Quantity(typeId);
		return itemInfo.total - itemInfo.used;
	}

    public void OnBeforeSerialized()
    {
        m_UnlockedGuestDecoList.Clear();
        m_UnlockedGuestDecoList.AddRange(m_UnlockedGuestDecoSet);
    }

    public void OnAfterDeserialized()
    {
        m_UnlockedGuestDecoSet.Clear();
        m_UnlockedGuestDecoSet.UnionWith(m_UnlockedGuestDecoList);
    }

    /// <summary>
    /// The order is reset, then load into the same instance, then rebuild the HashSet. Without the
    /// last step the set would not match the loaded list.
    /// </summary>
    public static void Load() {
        Persister.Reset(DecoInventory.Instance);
        Persister.Load(DECO_INVENTORY_FILE_NAME, DecoInventory.Instance);
        DecoInventory.Instance.OnAfterDeserialized();
    }

    /// <summary>
    /// The list is refreshed first because only the list is serialized. Otherwise unlocks made
    /// since the last save would be lost.
    /// </summary>
    public static void Save() {
        DecoInventory.Instance.OnBeforeSerialized();
        PlayerDataManager.instance.Save(DECO_INVENTORY_FILE_NAME, DecoInventory.Instance);
    }
    
    /// <summary>
    /// Zeroes used for every entry and keeps totals. It iterates a ToList snapshot so the
    /// dictionary isn't written while it is being enumerated. This method neither saves nor raises
    /// InventoryUpdated.
    /// </summary>
    public void ResetAllDecoUsedQuantity() {
        var l = inventory.ToList();
        foreach (KeyValuePair<int, ItemInfo> kv in l) {
            inventory[kv.Key] = new ItemInfo(kv.Value.total, 0);
        }
    }
    
    /// <summary>
    /// Saves before notifying, so listeners see the inventory already persisted.
    /// </summary>
    private void UpdateDB(int id) 
    {
        Save();
        if (InventoryUpdated != null) {
            InventoryUpdated();
        }
    } 

    /// <summary>
    /// Because this is a struct, callers get copies. Each change must be written back with
    /// inventory[id] = itemInfo.
    /// </summary>
    [System.Serializable]
    public struct ItemInfo
    {
        public int total;
        public int used;

        public ItemInfo(int total, int used) {
            this.total = total;
            this.used = used;
        }
    }
}
