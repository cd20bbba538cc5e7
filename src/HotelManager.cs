/*
 * Coordinates the hotel's floors and rooms and is reached through a static Instance set in Awake,
 * which also registers every UnlockRoomManager below it. The static Load or LoadForNPC rebuilds
 * the player's room and unlock data collections, which InitializeRoom then reads for each room, so
 * one of them runs before the floors are built. Initialize stores the UI, touch and icon
 * dependencies, builds the floors through InitializeLevels and then sets up the basement.
 * Initialized rooms are mapped by room id in m_RoomControllers, which Save, star rating and
 * lookups read; Upgrade shows one more floor and initializes only its new rooms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HotelManager : MonoBehaviour
{
    public static readonly string HOTEL_MANAGER_FILE_NAME = "HotelManager";

    [SerializeField]
    private HotelLevelController[] m_LevelControllers = null;
    
    [SerializeField]
    private HotelBasementManager m_HotelBasementManager = null;

    /// <summary>
    /// Both events start with an empty handler that subscribers cannot remove, so raising them
    /// needs no null check.
    /// </summary>
    public event Action<HotelManager> OnUpgraded = a => {};
    public event Action<HotelManager> OnUpgradeAnimationCompleted = a => {};

    private OverviewUIController m_OverviewUIController;
    
    private RoomServiceController m_RoomServiceController;

    /// <summary>
    /// Room id to controller for rooms on initialized floors; when an id repeats, the first
    /// controller stays and a warning is logged.
    /// </summary>
    private readonly Dictionary<int, IRoomController> m_RoomControllers = new Dictionary<int, IRoomController>();

    private HotelTouchManager m_HotelTouchManager;
    
    private ResourceIconsManager m_IconsManager;

    public OverviewUIController overviewUiController
    {
        get
        {
            return m_OverviewUIController;
        }
    }

    public ResourceIconsManager iconsManager
    {
        get
        {
            return m_IconsManager;
        }
    }

    public RoomServiceController roomServiceController
    {
        get
        {
            return m_RoomServiceController;
        }
    }

    #region Singleton

    public static HotelManager Instance
    {
        get;
        private set;
    }

    public static void StaticClean()
    {
        Instance = null;
    }

    #endregion // Singleton

    #region MonoBehaviour events

    private void Awake()
    {
        Instance = this;

        // Inactive children are included, so rooms on hidden floors are registered too.
        UnlockRoomManager[] roomManagers = GetComponentsInChildren<UnlockRoomManager>(true);
        foreach (UnlockRoomManager roomManager in roomManagers)
        {
            roomManager.Register();
        }
    }

    #endregion // MonoBehaviour events

    #region Public methods

    /// <summary>
    /// Dependencies are stored before InitializeLevels because InitializeRoom reads the touch
    /// manager, overview UI, room service and icons manager.
    /// </summary>
    public void Initialize(
        OverviewUIController overviewController,
        RoomServiceController roomServiceController,
        HotelTouchManager hotelTouchManager, 
        ResourceIconsManager iconsManager)
    {
        m_OverviewUIController = overviewController;
        m_RoomServiceController = roomServiceController;
        
        m_HotelTouchManager = hotelTouchManager;
        m_IconsManager = iconsManager;

        InitializeLevels(true);
        
        m_HotelBasementManager.Initialize(hotelTouchManager, iconsManager);
    }
    
    /// <summary>
    /// With reset true, the guest room registry, floor visibility, level state, room map and
    /// indicators are cleared first, so every active floor is set up again.
    /// </summary>
    public void InitializeLevels(bool reset)
    {
        UberDebug.LogChannel("Game Init", "InitializeLevels");
        
        if (reset)
        {
            GuestRoom.ClearRoomControllers();
            
            ResetLevels();
            if (m_OverviewUIController != null)
            {
                m_OverviewUIController.Clear();
            }

            if (m_RoomServiceController != null)
            {
                m_RoomServiceController.ClearAllIndicators();
            }
        }

		List<IRoomController> roomControllers = new List<IRoomController>();
        
        int levelCount = m_LevelControllers.Length;
        // Floor index 0 is not handled by this loop, nor by the loop in Clean.
        for (int i = 1; levelCount > i; ++i)
        {
            if (!m_LevelControllers[i].gameObject.activeSelf)
            {
                continue;
            }
		    // Active floors form the prefix from 0 to the current level (see SetVisibleLevel), so
		    // already initialized floors come first and leave the shared list empty until the
		    // first new floor fills it; their rooms are not initialized again.
		    if (!m_LevelControllers[i].isInitialized)
            {
                m_LevelControllers[i].Initialize();
                m_LevelControllers[i].GetAllRoomControllers(roomControllers);
            }
            
            int roomCount = roomControllers.Count;
            for (int j = 0; roomCount > j; ++j)
		    {
                InitializeRoom(roomControllers[j]);
                
                // Map the room controller for faster access.
                int roomId = roomControllers[j].roomId;
                if (m_RoomControllers.ContainsKey(roomId))
                {
                    Debug.LogWarning("Duplicate room id = " + roomId);
                }
                else
                {
                    m_RoomControllers[roomId] = roomControllers[j];
                }
		    }
        }

        if (PlayerDataManager.instance.IsPlayer())
        {
            Save();
        }
    }

    /// <summary>
    /// Returns the hotel to a blank state without loading anything: guest rooms' unlock managers,
    /// floors, UI indicators, every room on floors from 1 up with its mesh, and the basement
    /// villages are reset. InitializeLevels(true) builds the rooms again afterwards.
    /// </summary>
    public void Clean()
    {
        UberDebug.LogChannel("Game Init", "CleanLevels");
        
        GuestRoom.ClearRoomControllers();
        
        IEnumerable<UnlockRoomManager> roomManagers = UnlockRoomManager.GetGuestRooms();
        foreach (UnlockRoomManager roomManager in roomManagers)
        {
            roomManager.Reset();
        }
        
        ResetLevels();

        if (m_OverviewUIController != null)
        {
            m_OverviewUIController.Clear();
        }

        if (m_RoomServiceController != null)
        {
            m_RoomServiceController.ClearAllIndicators();
        }

        List<IRoomController> roomControllers = new List<IRoomController>();
        
        int levelCount = m_LevelControllers.Length;
        for (int i = 1; levelCount > i; ++i)
        {
            m_LevelControllers[i].Reset();
            
            m_LevelControllers[i].GetAllRoomControllers(roomControllers);
            
            int roomCount = roomControllers.Count;
            for (int j = 0; roomCount > j; ++j)
            {
                roomControllers[j].Reset();
                
                // A room without a RoomMeshController has already been reset above; only its mesh
                // reset is skipped.
                RoomMeshController roomMeshController = roomControllers[j].roomTransform.GetComponent<RoomMeshController>();
                if (null == roomMeshController)
                {
                    Debug.LogWarning("Missing room mesh controller.");
                    continue;
                }
                roomMeshController.Reset();
            }
        }
                
        m_HotelBasementManager.Clean();
    }

    /// <summary>
    /// Built fresh from the map keys on each call; holds only rooms on initialized floors, in no
    /// guaranteed order.
    /// </summary>
    public List<int> GetAllRoomIdsInUnlockedFloors()
    {
        return m_RoomControllers.Keys.ToList();
    }

    /// <summary>
    /// Steps run in order: unlock state is loaded, then the mesh is built for the saved room level,
    /// and only then does the controller get the mesh's components and its saved data. Missing
    /// components or either missing proxy stop it early and leave the room unloaded, though
    /// InitializeLevels still maps it.
    /// </summary>
    public void InitializeRoom(IRoomController roomController)
    {
        UnlockRoomManager unlockRoomManager = roomController.roomTransform.GetComponent<UnlockRoomManager>();
        RoomMeshController meshController = roomController.roomTransform.GetComponent<RoomMeshController>();
        
        if (null == meshController || null == unlockRoomManager)
        {
            Debug.LogWarning("Missing components.");
            return;
        }

        RoomControllerData roomControllerData = null;
        if (!PlayerDataManager.instance.roomControllerDataCollection.proxies.TryGetValue(unlockRoomManager.roomLocalId, out roomControllerData))
        {
            Debug.LogWarning("Failed to load room (room proxy) with id = " + unlockRoomManager.roomLocalId);
            return;
        }

        UnlockRoomManagerData unlockManagerData = null;
        // Unlock data is keyed by the room type's enum name followed by the local id, e.g.
        // SERIAL_MILL with 12 gives "SERIAL_MILL12".
        string key = unlockRoomManager.roomType.ToString() + unlockRoomManager.roomLocalId;
        if (!PlayerDataManager.instance.roomUnlockDataCollection.proxies.TryGetValue(key, out unlockManagerData))
        {
            Debug.LogWarning("Failed to load room (unlock proxy) with id = " + unlockRoomManager.roomLocalId);
            return;
        }
        unlockRoomManager.Load(unlockManagerData);

        meshController.Initialize(roomControllerData.roomLevel);

        roomController.Initialize(m_HotelTouchManager.roomZoomCamera, meshController.roomComponents);
        roomController.Load(roomControllerData);

        RoomTouchManager touchManager = roomController.roomTransform.GetComponent<RoomTouchManager>();
        if (touchManager)
        {
            touchManager.Initialize(roomController, m_HotelTouchManager);
        }

        // Only rooms above level 0 join the GuestRoom registry.
        if (0 < roomController.level)
        {
            GuestRoom.AddRoomController(unlockRoomManager.roomLocalId, roomController);
        }
        
        RoomOverviewController roomOverviewController = roomController.roomTransform.GetComponent<RoomOverviewController>();
        if (roomOverviewController)
        {
            roomOverviewController.Initialize(overviewUiController, roomServiceController);
        }
        
        RoomUnlockIconController roomUnlockIconController = roomController.roomTransform.GetComponent<RoomUnlockIconController>();
        if (roomUnlockIconController)
        {
            roomUnlockIconController.Initialize(iconsManager, ProgressionModel.Instance);
        }
        
        // Spawn resident guest in room.
        int guestId = GuestRoom.GuestIdForRoom(roomController.roomId);
        CharacterManager.SpawnGuestInRoom(guestId, roomController.roomTransform);
    }

    /// <summary>
    /// Floors up to floor stay active and only that top one shows its roof; e.g. floor 2 with four
    /// levels activates 0, 1 and 2 with a roof on 2 and deactivates 3.
    /// </summary>
    private void SetVisibleLevel(int floor, bool withAnimation = false)
    {
        int floorIncr = (floor + 1);
        
        int count = m_LevelControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            bool visible = (i + 1) < floorIncr;
            bool roofvisible = (i + 1) == floorIncr;
            bool active = visible || roofvisible;

            m_LevelControllers[i].gameObject.SetActive(active);
            m_LevelControllers[i].ShowRoof(roofvisible, withAnimation);
        }
    }

    /// <summary>
    /// If ProgressionModel refuses, nothing changes and false is returned; otherwise the new top
    /// floor appears with its roof animation, its rooms are initialized without a reset, and
    /// OnUpgraded fires.
    /// </summary>
    public bool Upgrade()
    {
        bool result = ProgressionModel.Instance.UpgradeHotelLevel();
        if (!result)
        {
            return false;
        }
        
        int level = ProgressionModel.Instance.currentHotelLevel;
        SetVisibleLevel(level, true);
        
        InitializeLevels(false);

        OnUpgraded(this);
        
        return true;
    }

    /// <summary>
    /// Unlike the loops in InitializeLevels and Clean, this resets every floor including index 0,
    /// and applies visibility without animation.
    /// </summary>
    private void ResetLevels()
    {
        int level = ProgressionModel.Instance.currentHotelLevel;
        SetVisibleLevel(level);
        
        int count = m_LevelControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            m_LevelControllers[i].Reset();
        }
        
        m_RoomControllers.Clear();
    }

    /// <summary>
    /// The camera target is the room at index 1 of that floor; null comes back when the floor or
    /// that room is missing.
    /// </summary>
    public Transform GetCameraTargetTransformForLevel(int level)
    {
        HotelLevelController hotelLevelController;
        m_LevelControllers.TryGetElementAt(level, out hotelLevelController);

        if (null == hotelLevelController)
        {
            return null;
        }
        
        IRoomController roomController = hotelLevelController.GetRoomController(1);
        if (roomController == null)
        {
            return null;
        }
        
        return roomController.roomTransform;
    }

    public bool IsMaxLevel()
    {
        // E.g. with 5 total floors this is true from hotel level 5 upward and false at level 4.
        return GameConfig.Instance.totalFloors <= ProgressionModel.Instance.currentHotelLevel;
    }

    public IRoomController GetRoomControllerById(int roomId)
    {
        IRoomController result;
        if (!m_RoomControllers.TryGetValue(roomId, out result))
        {
            return null;
        }
        return result;
    }

    public void HandleUpgradeAnimationCompletedEvent()
    {
        OnUpgradeAnimationCompleted(this);
    }

    /// <summary>
    /// Sums ratings only over mapped rooms, so floors not yet initialized add nothing.
    /// </summary>
    public int GetCurrentTotalStarRating()
    {
        int result = 0;
        foreach (KeyValuePair<int, IRoomController> kvp in m_RoomControllers)
        {
            IRoomController roomController = kvp.Value;
            int currentRating = roomController.GetCurrentStarRating();
            result += currentRating;
        }

        return result;
    }

    /// <summary>
    /// Same as Load, but the freshly built collections are filled from the named template instead
    /// of the player's saved files; Instance must be set.
    /// </summary>
    public static void LoadForNPC()
    {
        IRoomController[] roomControllers = Instance.GetComponentsInChildren<IRoomController>(true);
        var unlockManagers = roomControllers.Select(x => x.roomTransform.GetComponent<UnlockRoomManager>()).ToArray();
        
        PlayerDataManager.instance.roomUnlockDataCollection = new UnlockRoomManagerDataCollection(unlockManagers);
        PlayerDataManager.instance.roomControllerDataCollection = new RoomControllerDataCollection(roomControllers);
        
        Persister.LoadFromTemplate(UnlockRoomManager.UNLOCK_ROOM_MANAGER_FILE_NAME, PlayerDataManager.instance.roomUnlockDataCollection, "NpcPlayerTemplate");
        Persister.LoadFromTemplate(HOTEL_MANAGER_FILE_NAME, PlayerDataManager.instance.roomControllerDataCollection, "NpcPlayerTemplate");
    }

    public static void Load()
    {
        // The collections are rebuilt from every room under the hotel, inactive ones included,
        // before the saved files fill them; a room with no UnlockRoomManager yields a null entry.
        IRoomController[] roomControllers = Instance.GetComponentsInChildren<IRoomController>(true);
        var unlockManagers = roomControllers.Select(x => x.roomTransform.GetComponent<UnlockRoomManager>()).ToArray();

        PlayerDataManager.instance.roomUnlockDataCollection = new UnlockRoomManagerDataCollection(unlockManagers);
        PlayerDataManager.instance.roomControllerDataCollection = new RoomControllerDataCollection(roomControllers);

        Persister.Load(UnlockRoomManager.UNLOCK_ROOM_MANAGER_FILE_NAME, PlayerDataManager.instance.roomUnlockDataCollection);
        Persister.Load(HOTEL_MANAGER_FILE_NAME, PlayerDataManager.instance.roomControllerDataCollection);
    }
    
    /// <summary>
    /// Writes each mapped room into its proxy looked up by roomId, skipping rooms with no proxy,
    /// then saves the whole room data collection; unlock data is not written here.
    /// </summary>
    public static void Save()
    {
        IRoomController[] roomControllers = Instance.m_RoomControllers.Values.ToArray();
        int count = roomControllers.Length;
        for (int i = 0; count > i; ++i)
        {
            IRoomController controller = roomControllers[i];
            
            RoomControllerData roomControllerData = null;
            PlayerDataManager.instance.roomControllerDataCollection.proxies.TryGetValue(controller.roomId, out roomControllerData);
            
            if (roomControllerData == null)
            {
                Debug.LogWarning("Missing proxy room id = " + controller.roomId);
                continue;
            }
            
            controller.Save(roomControllerData);
        }
        
        PlayerDataManager.instance.Save(HOTEL_MANAGER_FILE_NAME, PlayerDataManager.instance.roomControllerDataCollection);
    }

    public void ForceGuestCheckOut(int guestId)
    {
        GuestRoom.BeginGuestCheckout(guestId);
    }
    
    public void CheatUnlockAllRoomsForAvailableFloors()
    {
    }

    #endregion // Public methods
}
