/*
 * Manages the basement's mill slots and the mills built on them, and is reached through a
 * singleton set in Awake. The static Load reads saved unlock data into a shared static collection,
 * which Initialize later walks to recreate the saved mills through LoadMill, so Load must run
 * before Initialize. BuildMill places a new mill that starts unlocking and saves at once. Placed
 * mills are tracked in m_MillMap by slot index, which GetAvailableMills filters, and the highlight
 * methods toggle the per-slot marker renderers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HotelBasementManager : MonoBehaviour
{
    public static readonly string BASEMENT_MANAGER_FILE_NAME = "Basement";
    
    [SerializeField]
    private Transform m_CameraAnchor;
    
    [SerializeField]
    private VillageManager[] m_VillageControllers = null;
    
    [SerializeField]
    private Transform[] m_SlotAnchorRefs = null;
    
    [SerializeField]
    private Transform[] m_SlotTransforms = null;
    
    [SerializeField]
    private MeshRenderer[] m_SlotHighlightRenderers;

    /// <summary>
    /// Slot index to the mill placed there; filled by BuildMill and LoadMill and cleared at the
    /// start of Initialize.
    /// </summary>
    private readonly Dictionary<int, MillController> m_MillMap = new Dictionary<int, MillController>();
    
    /// <summary>
    /// Static so the static Load can fill it before any Initialize reads it; Load fills it from the
    /// same file name UnlockRoomManager uses.
    /// </summary>
    private static UnlockRoomManagerDataCollection s_LoadedSaveData = new UnlockRoomManagerDataCollection();

    private ResourceIconsManager m_IconsManager;

    public Transform cameraAnchorTransform
    {
        get
        {
            return m_CameraAnchor;
        }
    }

    #region Singleton

    public static HotelBasementManager instance
    {
        get;
        private set;
    }

    [StaticClean]
    private static void StaticClean()
    {
        instance = null;
    }

    #endregion // Singleton

    #region MonoBehaviour events

    private void Awake()
    {
        instance = this;
    }

    #endregion // MonoBehaviour events

    #region Public methods

    /// <summary>
    /// m_IconsManager is stored first because LoadMill hands it to each mill, and the map is
    /// cleared so only mills rebuilt here are tracked.
    /// </summary>
    public void Initialize(
        HotelTouchManager hotelTouchManager,
        ResourceIconsManager iconsManager)
    {
        m_IconsManager = iconsManager;

        SetHightlightForAllSlots(false);

        int count = m_VillageControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            m_VillageControllers[i].Initialize(hotelTouchManager);
        }

        m_MillMap.Clear();

        foreach (var kvp in s_LoadedSaveData.proxies)
        {
            UnlockRoomManagerData sd = kvp.Value;
            
            // The saved state is an enum name; Enum.Parse throws on a name that is not an
            // UnlockState member, which stops the remaining mills. Locked and unlockable entries
            // are skipped, so only later states get a building.
            UnlockRoomManager.UnlockState unlockState = (UnlockRoomManager.UnlockState)System.Enum.Parse(typeof(UnlockRoomManager.UnlockState), sd.currentState);
            if (UnlockRoomManager.UnlockState.LOCKED == unlockState || UnlockRoomManager.UnlockState.UNLOCKABLE == unlockState)
            {
                continue;
            }

            // Only the two mill room types pick static data; any other type leaves it null and is
            // skipped below, as is a failed lookup.
            UnlockRoomManager.RoomType roomType = (UnlockRoomManager.RoomType)System.Enum.Parse(typeof(UnlockRoomManager.RoomType), sd.roomType);
            MillStaticData millStaticData = null;
            switch (roomType)
            {
                case UnlockRoomManager.RoomType.PARALLEL_MILL:
                    millStaticData = MillStaticData.Get(MillStaticData.Category.Parallel, sd.roomLocalId);
                    break;
                case UnlockRoomManager.RoomType.SERIAL_MILL:
                    millStaticData = MillStaticData.Get(MillStaticData.Category.Serial, sd.roomLocalId);
                    break;
            }

            if (null == millStaticData)
            {
                continue;
            }

            LoadMill(millStaticData, sd.placementSlotId, unlockState, sd.completionTime);
        }
    }

    /// <summary>
    /// Returns null and logs when the index lookup into m_SlotTransforms fails.
    /// </summary>
    public Transform GetSlotTransform(int index)
    {
        Transform result;
        if (!m_SlotTransforms.TryGetElementAt(index, out result))
        {
            Debug.LogWarning("Invalid slot index = " + index);
            return null;
        }

        return result;
    }

    /// <summary>
    /// Appends without clearing output, only mills whose state is UNLOCKED, in ascending slot
    /// order; e.g. UNLOCKED mills at slots 3 and 1 and an UNLOCKING one at slot 0 add slot 1's
    /// mill, then slot 3's.
    /// </summary>
    public void GetAvailableMills(List<MillController> output)
    {
        var millControllers = m_MillMap
            .Where(x => UnlockRoomManager.UnlockState.UNLOCKED == x.Value.unlockRoomManager.currentState)
            .OrderBy(x => x.Key)
            .Select(x => x.Value);

        output.AddRange(millControllers);
    }

    /// <summary>
    /// Unlike LoadMill, this does not check whether the slot already holds a mill, so callers must
    /// pass a free slot that is one of m_SlotTransforms.
    /// </summary>
    public void BuildMill(MillStaticData millStaticData, Transform slotTransform)
    {
        if (null == slotTransform)
        {
            Debug.LogWarning("Missing anchor.");
            return;
        }
        
        MillController refComponent = Resources.Load<MillController>(millStaticData.buildingPrefabName);
        if (null == refComponent)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        MillController buildingController = Instantiate(refComponent);
        // SetParent keeps world placement by default, so the local values are then reset to sit
        // the mill at the slot origin with the prefab's own scale.
        buildingController.transform.SetParent(slotTransform);
        buildingController.transform.localPosition = Vector3.zero;
        buildingController.transform.localRotation = Quaternion.identity;
        buildingController.transform.localScale = refComponent.transform.localScale;
        
        buildingController.Initialize(millStaticData, m_IconsManager);
        
        // The slot index is the transform's position in m_SlotTransforms; a transform not in the
        // array gives -1, which is then used as map key and slot id.
        int index = System.Array.IndexOf(m_SlotTransforms, slotTransform);
        buildingController.unlockRoomManager.InitializeForMill(millStaticData, UnlockRoomManager.UnlockState.UNLOCKING, index, millStaticData.unlockDurationSeconds);
        
        m_MillMap[index] = buildingController;

        // The occupied slot's collider is turned off so raycasts stop hitting the slot itself.
        Collider slotCollider = slotTransform.GetComponent<Collider>();
        if (slotCollider)
        {
            slotCollider.enabled = false;
        }
        
        GameTracker.TrackBuildingUpdateStart(ProgressionModel.Instance.currentLevel, millStaticData.GetTrackingID(), 0, millStaticData.unlockDurationSeconds, millStaticData.costSoftCurrency);
        
        Save();
    }

    /// <summary>
    /// Restores a saved mill; unlike BuildMill it takes the slot id directly, refuses a missing or
    /// already occupied slot, and does not save.
    /// </summary>
    public void LoadMill(MillStaticData millStaticData, int placementSlotId, UnlockRoomManager.UnlockState unlockState, double completionTime)
    {
        Transform slotTransform = GetSlotTransform(placementSlotId);
        if (null == slotTransform || null != slotTransform.GetComponentInChildren<MillController>())
        {
            // Slot already busy
            Debug.LogWarning("Can't build on slot = " + placementSlotId);
            return;
        }
        
        MillController refComponent = Resources.Load<MillController>(millStaticData.buildingPrefabName);
        if (null == refComponent)
        {
            Debug.LogWarning("Missing prefab.");
            return;
        }

        MillController buildingController = Instantiate(refComponent);
        buildingController.transform.SetParent(slotTransform);
        buildingController.transform.localPosition = Vector3.zero;
        buildingController.transform.localRotation = Quaternion.identity;
        buildingController.transform.localScale = refComponent.transform.localScale;
        
        buildingController.Initialize(millStaticData, m_IconsManager);
        
        // The remaining time is derived from the stored completion time rather than from a saved
        // duration.
        float remainingTime = PersistentTimer.GetTimeLeft(completionTime);
        buildingController.unlockRoomManager.InitializeForMill(millStaticData, unlockState, placementSlotId, remainingTime);
        
        m_MillMap[placementSlotId] = buildingController;
        
        Collider slotCollider = slotTransform.GetComponent<Collider>();
        if (slotCollider)
        {
            slotCollider.enabled = false;
        }
    }

    public void SetHightlightForAllSlots(bool value)
    {
        int count = m_SlotHighlightRenderers.Length;
        for (int i = 0; count > i; ++i)
        {
            MeshRenderer meshRenderer = m_SlotHighlightRenderers[i];
            meshRenderer.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// The target slot gets value and every other slot gets the opposite; a renderer matches when
    /// its direct parent is targetTransform.
    /// </summary>
    public void SetHighlightForSlot(Transform targetTransform, bool value)
    {
        int count = m_SlotHighlightRenderers.Length;
        for (int i = 0; count > i; ++i)
        {
            MeshRenderer meshRenderer = m_SlotHighlightRenderers[i];
            
            bool highlightActive = targetTransform == meshRenderer.transform.parent ? value : !value;
            meshRenderer.gameObject.SetActive(highlightActive);
        }
    }

    /// <summary>
    /// Matches by renderer index instead of parent; e.g. index 2 with value true shows marker 2 and
    /// hides all others, while false hides only marker 2 and shows the rest.
    /// </summary>
    public void SetHighlightForSlot(int index, bool value)
    {
        int count = m_SlotHighlightRenderers.Length;
        for (int i = 0; count > i; ++i)
        {
            MeshRenderer meshRenderer = m_SlotHighlightRenderers[i];
            bool active = i == index ? value : !value;
            meshRenderer.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Without the singleton set in Awake, this logs and leaves the static save data as it was.
    /// </summary>
    public static void Load()
    {
        if (null == instance)
        {
            Debug.LogWarning("Missing instance = " + typeof(HotelBasementManager).Name);
            return;
        }
        
        Persister.Load(UnlockRoomManager.UNLOCK_ROOM_MANAGER_FILE_NAME, s_LoadedSaveData);
    }
    
    public static void Save()
    {
        UnlockRoomManager.Save();            
    }

    /// <summary>
    /// Only village controllers are cleaned; mills in m_MillMap and the slots they occupy are left
    /// as they are.
    /// </summary>
    public void Clean()
    {
        int count = m_VillageControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            m_VillageControllers[i].Clean();
        }
    }

    #endregion // Public methods
}
