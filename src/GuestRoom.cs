/*
 * Tracks which guest occupies which hotel room and when each guest should check out. It uses
 * static maps keyed by guest id, a registry of room controllers keyed by room id, and a list of
 * guests whose checkout has begun. Checking a guest in creates a GuestRoom with a PersistentTimer
 * whose completion calls BeginGuestCheckout. The guest then waits in the checking-out list until
 * ConfirmCheckout shows a thank-you popup whose click runs CompleteGuestCheckout, which clears
 * every record, reports tracking and saves. Load reads the saved collection and checks each guest
 * in again. Room queries join the guest map with controllers registered through AddRoomController.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using King.Core.Json;
using static Persister;
using Newtonsoft.Json;
using UnityEngine;

public class GuestRoomDataCollection
{
    /// <summary>
    /// Starts empty so Persister.Load can fill it.
    /// </summary>
    public GuestRoomDataCollection()
    {
        guestRooms = new Dictionary<int, GuestRoom>();
    }

    public GuestRoomDataCollection(Dictionary<int, GuestRoom> guestsToRooms)
    {
        // Stores the reference it receives, so Save persists the live guest map rather than a
        // copy.
        this.guestRooms = guestsToRooms;
    }

    [CloudSerialized]
    public Dictionary<int, GuestRoom> guestRooms;
}

public class GuestRoom
{
    /// <summary>
    /// Loaded instances only carry data; InitializeGuestRooms builds fresh GuestRoom objects from
    /// their fields.
    /// </summary>
    [JsonConstructor]
    private GuestRoom()
    {
        lastCollectionTime = null;
        checkoutTimer = null;
    }

    public GuestRoom(int roomId, uint telegramId, int guestStar, int contractReward)
    {
        this.roomId = roomId;
        this.telegramId = telegramId;
        this.guestStar = guestStar;
        this.contractReward = contractReward;
        // Collection time starts at check-in; the timer is attached later by
        // CheckInGuestSkipReservation.
        this.lastCollectionTime = DateTime.UtcNow;
        this.checkoutTimer = null;
    }

    public static IDictionary<int, GuestRoom> GuestsInRooms
    {
        // Returns the live map, so a caller's change alters the real check-in state.
        get { return guestsToRooms; }
    }

    // Guest Room Events
    public static event Action<int> OnGuestCheckedIn;
    public static event Action<int> OnGuestCheckedOut;
    public static event Action<int> OnGuestCheckingOut;

    [CloudSerialized] public int roomId;
    [CloudSerialized] public int guestStar;
    [CloudSerialized] public int contractReward;
    [CloudSerialized] public uint telegramId;
    [CloudSerialized] bool stayTimerIsPaused;
    [CloudSerialized] public DateTime? lastCollectionTime;
    [CloudSerialized] public PersistentTimer checkoutTimer;
    
    [StaticClean()]
    public static void StaticClean()
    {
        OnGuestCheckedIn = delegate { };
        OnGuestCheckedOut = delegate { };
        OnGuestCheckingOut = delegate { };
    }

    [StaticInit(100)]
    public static void StaticInit()
    {
        // Does not touch the events, which StaticClean resets.
        rooms.Clear();
        guestsToRooms.Clear();
        guestCheckingOut.Clear();
        guestCheckoutTimes.Clear();
    }

    public static void InitializeGuestRooms()
    {
        if (PlayerDataManager.instance.guestRoomDataCollection == null)
        {
            Debug.LogError("Invalid guest room serialization proxy container.");
            return;
        }
        // The loop enumerates the loaded dictionary, which is separate from guestsToRooms. The
        // check-in calls below write guestsToRooms and replace the collection object through Save,
        // but they do not change the dictionary being enumerated. Each check-in raises
        // OnGuestCheckedIn and saves, once per guest.
        foreach (var loadSave in PlayerDataManager.instance.guestRoomDataCollection.guestRooms)
        {
            var guestId = loadSave.Key;
            var guestRoom = loadSave.Value;
            // A running timer resumes from its remaining time cast to int. A timer that never
            // started keeps its full duration and is restored paused.
            var guestStayDuration = guestRoom.checkoutTimer.Started ? (int)guestRoom.checkoutTimer.timeLeft : (int)guestRoom.checkoutTimer.TotalDuration;

            var tmpGuestRoom = CheckInGuestSkipReservation(guestId, guestRoom.roomId, guestRoom.telegramId, guestRoom.guestStar,
                guestStayDuration, guestRoom.contractReward, pauseStayTimer: !guestRoom.checkoutTimer.Started);

            // Keeps the saved collection time and falls back to now when none was stored.
            tmpGuestRoom.lastCollectionTime = guestRoom.lastCollectionTime.HasValue ? guestRoom.lastCollectionTime : DateTime.UtcNow;
        }
    }

    // Room Information

    public static void ClearRoomControllers()
    {
        rooms.Clear();
    }

    public static void AddRoomController(int roomId, IRoomController controller)
    {
        // Registering the same room id again replaces the earlier controller.
        rooms[roomId] = controller;
    }

    public static IRoomController RoomById(int roomId)
    {
        IRoomController controller = null;

        if(!rooms.TryGetValue(roomId, out controller))
        {
            Debug.LogWarning("Trying to get room for ID which does not exist");
            return null;
        }

        return controller;
    }

    // Guest Stay Management

    public static GuestRoom CheckInGuestSkipReservation(int guestId, int roomId, uint telegramId, int guestStar, int stayDuration, int contractReward, bool pauseStayTimer = false)
    {
        // Replaces any existing record for this guest.
        GuestRoom guestToRoom = new GuestRoom(roomId, telegramId, guestStar, contractReward);

        guestsToRooms[guestId] = guestToRoom;

        PersistentTimer timer = new PersistentTimer();

        // For example, guest 2 gets the timer id "Guest2".
        timer.id = "Guest" + guestId;

        timer.SetOnComplete(delegate
        {
            GuestRoom.BeginGuestCheckout(guestId);
        });

        // A paused timer only records its duration; StartAllGuestTimers starts it later.
        if (!pauseStayTimer)
        {
            timer.BeginCountdown(stayDuration);
        }
        else
        {
            timer.TotalDuration = stayDuration;
        }

        // Projected checkout, e.g. a 3600-second stay gives one hour from now. It is stored even
        // for a paused timer, so ordering queries use this projection.
        guestCheckoutTimes[guestId] = DateTime.UtcNow.AddSeconds(stayDuration);

        guestToRoom.checkoutTimer = timer;

        // Raised before Save, so handlers see the guest in guestsToRooms.
        OnGuestCheckedIn(guestId);

        GuestRoom.Save();

        return guestToRoom;
    }

    public static PersistentTimer CheckOutTimerForGuest(int guestId)
    {
        GuestRoom guestToRoom = null;

        if(!guestsToRooms.TryGetValue(guestId, out guestToRoom))
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return null;
        }

        if(null == guestToRoom)
        {
            Debug.LogWarning("No guest room for guest id = " + guestId);
            return null;
        }

        return guestToRoom.checkoutTimer;
    }

    public static bool IsRoomAvailableForRent(int roomId)
    {
        // A room is rentable only if no guest holds it, a controller is registered, and that
        // controller's transform has an UnlockRoomManager in the UNLOCKED state.
        GuestRoom guestToRoom = GuestRoom.GuestRoomById(roomId);

        if(null != guestToRoom)
        {
            return false;
        }

        var roomController = GuestRoom.RoomById(roomId);
        if(null == roomController)
        {
            return false;
        }

        var unlocker = roomController.roomTransform.GetComponent<UnlockRoomManager>();
        if(null == unlocker || UnlockRoomManager.UnlockState.UNLOCKED != unlocker.currentState)
        {
            return false;
        }

        return true;
    }

    // This function returns an array to facilitate testing
    public static int[] GetAvailableRooms()
    {
        // Filters and returns each controller's own roomId, not the dictionary key it was
        // registered under.
        int[] ids = rooms
                    .Where(x => GuestRoom.IsRoomAvailableForRent(x.Value.roomId))
                    .Select(x => x.Value.roomId)
                    .ToArray()
        ;
        return ids;
    }

    public static int GetTotalGuestCount()
    {
        return guestsToRooms.Count;
    }

    // This function returns an array to facilitate testing
    public static int[] GuestIdsOrderedByCheckout()
    {
        // Earliest projected checkout first; guests whose time has already passed are still
        // included.
        var kvps = guestCheckoutTimes.OrderBy(kvp => kvp.Value);
        var guestIds = kvps.Select(kvp => kvp.Key);
        var result = guestIds.ToArray();
        return result;
    }

    public static GuestRoom GuestRoomById(int roomId)
    {
        // Looks up the guest through a linear scan; 0 means the room is empty.
        int guestId = GuestIdForRoom(roomId);
        GuestRoom guestToRoom = null;

        if(!guestsToRooms.TryGetValue(guestId, out guestToRoom))
        {
            return null;
        }

        return guestToRoom;
    }

    public static DateTime GetNearestCheckOutTime(DateTime currentTime)
    {
        // Returns DateTime.MaxValue when no checkout lies strictly after currentTime. For example,
        // checkouts 30 s before and 90 s after the current time give the latter.
        DateTime nearestTime = DateTime.MaxValue;

        foreach (var kvp in guestCheckoutTimes)
        {
            if (kvp.Value > currentTime)
            {
                if (kvp.Value < nearestTime)
                {
                    nearestTime = kvp.Value;
                }
            }
        }

        return nearestTime;
    }

    public static List<IRoomController> RoomsMatchingStarRequirements(int starsRequired)
    {
        IRoomController ignored;
        return RoomsMatchingStarRequirements(starsRequired, out ignored);
    }

    /// <summary>
    /// Keeps available, active rooms rated at least starsRequired. bestMatch is the one with the
    /// smallest surplus, and ties keep the first found because the comparison is strict. For
    /// example, required 2 and ratings 4, 3, 3 give the first 3-star room.
    /// </summary>
    public static List<IRoomController> RoomsMatchingStarRequirements(int starsRequired, out IRoomController bestMatch)
    {
        var matchingRooms = new List<IRoomController>();

        bestMatch = null;

        int[] roomIds = GuestRoom.GetAvailableRooms();

        foreach(int roomId in roomIds)
        {
            IRoomController controller = null;

            if(!rooms.TryGetValue(roomId, out controller))
            {
                Debug.LogWarning("Missing room controller for room id = " + roomId);
            }
            else
            {
                // Rooms whose GameObject is inactive in the hierarchy are left out of both
                // results.
                if(false == controller.roomTransform.gameObject.activeInHierarchy)
                {
                    continue;
                }

                int starRating = controller.GetCurrentStarRating();

                if(starRating >= starsRequired)
                {
                    matchingRooms.Add(controller);

                    if(null != bestMatch && (starRating - starsRequired) < (bestMatch.GetCurrentStarRating() - starsRequired))
                    {
                        bestMatch = controller;
                    }
                    else if(null == bestMatch)
                    {
                        bestMatch = controller;
                    }
                }
            }
        }

        return matchingRooms;
    }

    public static bool IsGuestCheckedIn(int guestId)
    {
        return guestsToRooms.ContainsKey(guestId);
    }

    public static bool IsGuestCheckingOut(int guestId)
    {
        return guestCheckingOut.Contains(guestId);
    }

    public static int RoomIdforGuest(int guestId)
    {
        GuestRoom guestToRoom = null;

        if(!guestsToRooms.TryGetValue(guestId, out guestToRoom))
        {
            Debug.LogWarning("Trying to get Room ID for guest which does not exist");
            // -1 signals a guest without a room.
            return -1;
        }

        return guestToRoom.roomId;
    }

    public static int GetStarRequiredForGuest(int guestId)
    {
        GuestRoom guestToRoom = null;

        if(!guestsToRooms.TryGetValue(guestId, out guestToRoom))
        {
            // 0 stands for a guest who is not checked in.
            return 0;
        }

        return guestToRoom.guestStar;
    }

    public static int GuestIdForRoom(int roomId)
    {
        // Linear scan that returns the first guest in the room, or 0 when none; GetRoomStatusInfo
        // relies on 0 meaning empty.
        foreach(var kvp in guestsToRooms)
        {
            if(kvp.Value.roomId == roomId)
            {
                return kvp.Key;
            }
        }

        return 0;
    }

    public static void StartAllGuestTimers()
    {
        foreach(var kvp in guestsToRooms)
        {
            // Starts only timers that are neither running nor finished, such as those restored
            // paused by InitializeGuestRooms.
            if(!kvp.Value.checkoutTimer.Started && !kvp.Value.checkoutTimer.isCompleted)
                kvp.Value.checkoutTimer.Start();
        }
    }

    public static void SkipGuestCheckout(int guestId)
    {
        Debug.LogWarning("Skipping a guest's checkout!");
    }

    /// <summary>
    /// Runs when a stay timer completes. The guest stays in guestsToRooms and keeps the room until
    /// CompleteGuestCheckout.
    /// </summary>
    public static void BeginGuestCheckout(int guestId)
    {
        guestCheckingOut.Add(guestId);
        OnGuestCheckingOut(guestId);
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUEST_CHECKOUT_BEGAN);
    }

    public static void CompleteGuestCheckout(int guestId)
    {
        GuestRoom guestToRoom = null;
        guestsToRooms.TryGetValue(guestId, out guestToRoom);

        if(null == guestToRoom)
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return;
        }

        // Raised before removal so handlers can still look up the guest's room.
        OnGuestCheckedOut(guestId);

        guestCheckingOut.Remove(guestId);
        guestsToRooms.Remove(guestId);
        guestCheckoutTimes.Remove(guestId);
        guestToRoom.checkoutTimer = null;

        // Reports the telegram, the room, the player's level and a JSON map of every room's star
        // rating.
        GameTracker.TrackCheckOut(guestToRoom.telegramId, guestToRoom.roomId, 
            ProgressionModel.Instance.currentLevel, JsonMapper.ToJson(GetRoomsStarRating()));

        GuestRoom.Save();

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUEST_CHECKOUT_COMPLETED);

        //End Of Tutorial Tracking

        if (guestId == 3)
        {
            GameTracker.TrackFunnel("CheckoutGuest3", 29, "First time check out guest 3", 0, false);
        }

        if (guestId == 1)
        {
            GameTracker.TrackFunnel("CheckoutGuest1", 29, "First time check out guest 1", 0, false);
        }


    }

    public static void ConfirmCheckout(int guestId)
    {
        if (!guestsToRooms.ContainsKey(guestId))
        {
            Debug.LogWarning("Invalid guest id = " + guestId);
            return;
        }
        //Show the thank you popup instead of directly checking out the guest
        var prefab = Resources.Load<ThankYouNotePopup>("ThankYouNotePopup");
        // If the prefab or popup is missing the method returns silently, and the guest stays
        // waiting to check out.
        if (null == prefab)
            return;

        var thankYouNotePopup = PopUpController.Instance.ShowPopup<ThankYouNotePopup>(prefab.gameObject, true, false, true);

        if (null == thankYouNotePopup)
            return;

        thankYouNotePopup.GuestID = guestId;

        thankYouNotePopup.PresentTelegram();
        // The popup passes back the guest id that CompleteGuestCheckout removes.
        thankYouNotePopup.CheckOutClicked += (id) => { GuestRoom.CompleteGuestCheckout(id); };
    }

    public static void Save()
    {
        // Replaces the shared collection with a wrapper around the live map before writing it.
        PlayerDataManager.instance.guestRoomDataCollection = new GuestRoomDataCollection(guestsToRooms);
        PlayerDataManager.instance.Save(GUEST_ROOM_FILE_NAME, PlayerDataManager.instance.guestRoomDataCollection);
    }

    public static void Load()
    {
        // Starts from a fresh empty collection so that stale entries do not survive. Existing
        // entries in guestsToRooms are only overwritten per guest id, not cleared.
        PlayerDataManager.instance.guestRoomDataCollection = new GuestRoomDataCollection();

        Persister.Load(GUEST_ROOM_FILE_NAME, PlayerDataManager.instance.guestRoomDataCollection);

        InitializeGuestRooms();
    }

    public static RoomStatusInfo GetRoomStatusInfo(int roomId)
    {
        int guestId = GuestRoom.GuestIdForRoom(roomId);
        var result = new RoomStatusInfo();
        result.roomId = roomId;
        result.guestId = guestId;
        {
            // With no guest, roomStatus keeps the RoomStatusInfo default.
            if(0 < guestId)
            {
                if(GuestRoom.IsGuestCheckingOut(guestId))
                {
                    result.roomStatus = RoomStatusInfo.RoomStatus.WAITING_TO_CHECK_OUT;
                }
                else
                {
                    result.roomStatus = RoomStatusInfo.RoomStatus.GUEST;
                }
            }
        }
        return result;
    }

    public static int GetTotalRoomStarRating()
    {
        int totalRating = 0;

        foreach (var controller in GuestRoom.rooms)
        {
            // Truncates each room's rating before adding, e.g. 2.7 and 3.6 sum to 5.
            totalRating += (int)controller.Value.GetScoreInfo(false).starRating;
        }

        return totalRating;
    }

    public static Dictionary<string, string> GetRoomsStarRating()
    {
        var ratings = new Dictionary<string, string>();

        foreach (var controller in GuestRoom.rooms)
        {
            // Keys are room ids as text and values have two decimals, e.g. "3.50".
            ratings[controller.Key.ToString()] = controller.Value.GetScoreInfo(false).starRating.ToString("f2");
        }

        return ratings;
    }

    public static int GetHotelFloorLevel(int roomId)
    {
        // Extract the floor level from the name key.
        var roomStaticInfo = RoomStaticData.Get(roomId);
        var roomNameKey = roomStaticInfo.nameKey;
        var roomName = TextManager.Instance.GetText(roomNameKey);
        // Uses the localized name and takes the first character in '1' to '5', returning 0 when
        // none is found. For example, "Suite 0412" gives 4, because '0' is not in the set.
        int indexOfDigit = roomName.IndexOfAny(ROOM_NUMBER_SET);

        if(-1 == indexOfDigit) return 0;

        int levelId = int.Parse(roomName[indexOfDigit].ToString());

        return levelId;
    }

    private static readonly string GUEST_ROOM_FILE_NAME = "GuestRoom";

    private static Dictionary<int, IRoomController> rooms = new Dictionary<int, IRoomController>();

    private static Dictionary<int, GuestRoom> guestsToRooms = new Dictionary<int, GuestRoom>();

    /// <summary>
    /// Projected checkout times, filled at check-in and removed at checkout.
    /// </summary>
    private static Dictionary<int, DateTime> guestCheckoutTimes = new Dictionary<int, DateTime>();

    /// <summary>
    /// Guests whose timer has finished but whose checkout is not yet confirmed.
    /// </summary>
    private static List<int> guestCheckingOut = new List<int>();

    private static readonly char[] ROOM_NUMBER_SET = new char[] {'1', '2', '3', '4', '5'};
}
