/*
 * Manages guest telegrams, which are time-limited offers from guests who want a room. It picks
 * guests by weighted chance on a repeating timer, shows each one as a character waiting in front
 * of the hotel, and walks that character to a room when the player checks it in. When the offer's
 * timer runs out, the character leaves instead. The order of m_Telegrams is shared by everything
 * here: a telegram's index is also its guest's slot in m_GuestQueuePositions, so the list must
 * change before queue positions are recomputed. After a load, HandlePostLoad drops expired offers,
 * respawns the waiting guests and fills in telegrams missed while the game was closed. It arms the
 * arrival timer only once no tutorial telegram is left unaccepted. State is written through the
 * static Save, which serializes the single Instance.
 */
using System;
using System.Collections.Generic;
using Grand;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;
using CollectionExtensions;
using King.Core.Json;

#pragma warning disable 0618

/// <summary>
/// Saved fields carry Persister.CloudSerialized. Load and Save act on the static Instance, so Awake
/// must have run before either is called.
/// </summary>
public class TelegramController : MonoBehaviour
{
	// constants
	private static readonly string TELEGRAM_CONTROLLER_FILE_NAME = "Telegram";

	// member variables

    [Persister.CloudSerialized]
    private long m_LastTelegramTimeBinary = 0;
    /// <summary>
    /// Counts every telegram built by GenerateTelegramForGuest, tutorial ones included. It stops
    /// rising at uint.MaxValue instead of wrapping to zero. GenerateTelegram compares it with the
    /// number of tutorial guests to detect the first normal telegrams.
    /// </summary>
    [Persister.CloudSerialized]
    private uint m_TelegramGeneratedCount = 0;

    /// <summary>
    /// Holds one entry per tutorial guest, added once by InitializePredifinedTelegramStates. An
    /// entry only moves forward, from Pending to Received to Accepted. A Received entry keeps its
    /// telegram from expiring, both on load and when its timer fires.
    /// </summary>
    [Persister.CloudSerialized] // for telegram save file, pre-defined telegrams
    private Dictionary<int, PredefinedTelegramState> m_PredefinedTelegramStates = new Dictionary<int, PredefinedTelegramState>(); // keys are guest ids

    /// <summary>
    /// Pending means the telegram has not been sent yet. Received means it is waiting in the queue.
    /// Accepted means the guest was checked in or the tutorial was bypassed.
    /// </summary>
    public enum PredefinedTelegramState {
        Pending,
        Received,
        Accepted
    };

	public delegate void TelegramExpired(Telegram t);

	/// <summary>
	/// Starts with an empty handler, so the Invoke in GenerateTelegramForGuest needs no null check
	/// when nothing has subscribed.
	/// </summary>
	public event System.Action OnTelegramGenerated = () => {};

    [Persister.CloudSerialized]
    private List<Telegram> m_Telegrams = new List<Telegram>();

    /// <summary>
    /// Created lazily by SetNextTelegramTimer. It stays null until the first arrival countdown is
    /// armed, and GetTimeLeftToNextTelegramSeconds reports 0 in that state.
    /// </summary>
    private PersistentTimer m_NextTelegramTimer;
    /// <summary>
    /// A buffer that GenerateTelegram clears and refills on each call, so the guest lookup does not
    /// allocate a new list every time.
    /// </summary>
    private List<GuestStaticData> m_CurrentFloorGuestList = new List<GuestStaticData>();

    // telegram list read only access
    public IList<Telegram> telegrams
    {
        // Wraps the list in a read-only view, so callers can read telegrams but cannot change the
        // order that the queue slots depend on.
        get { return m_Telegrams.AsReadOnly(); }
    }

    public int telegramCount
    {
        get { return m_Telegrams.Count; }
    }


	// this object's transform also used for anchoring the popup
	public GameObject anchor;
    public GameObject TelegramIcon;
	public GameObject Badge;
	public TMP_Text counter;

	public static TelegramController Instance;

    /// <summary>
    /// Hands the guest id from CheckInSender to SelectedGuestRoom and SelectionCancelled. It is
    /// only meaningful while a room choice is in progress.
    /// </summary>
    private int guestPending; // used on check-in to keep track of guest id of telegram

	[SerializeField] private Waypoint ArrivalWaypoint;
	[SerializeField] private Waypoint StationWaypoint;
	[SerializeField] private Waypoint[] m_GuestQueuePositions = null;


	[SerializeField] private Transform m_CharacterRoot = null;

    private HotelManager m_HotelManager;
	private OverviewUIController m_OverviewUIController;

    public OverviewUIController OverviewUIController
	{
		get
		{
			return m_OverviewUIController;
		}
	}


	/// <summary>
	/// Maps a guest id to the character waiting in the queue for that guest.
	/// QueueGuestInFrontOfHotel adds the entry. The entry is removed when the guest heads to a room
	/// or leaves after expiry.
	/// </summary>
	private Dictionary<int, CharacterManager> hotelCheckInQueue = new Dictionary<int, CharacterManager>();

	//Telegram check-in result types
	public enum CheckInResultType
	{
		Success = 0,
		TelegramExpired,
		NoAvailableRoom,
		NotMeetingRoomRequirements,
		Max
	}

	void Awake()
	{
		Instance = this;
	}

	public void Initialize(HotelManager hotelManager, ResourceIconsManager iconsManager, OverviewUIController overviewUIController)
	{
		m_HotelManager = hotelManager;
		m_OverviewUIController = overviewUIController;
	}

	[Grand.StaticClean]
	public static void StaticClean() {
		Instance = null;
	}
	
	/// <summary>
	/// Fills Instance from the saved file, then rebuilds timers, queue characters and missed
	/// arrivals from the restored data.
	/// </summary>
	public static void Load() {
		Persister.Load(TELEGRAM_CONTROLLER_FILE_NAME, Instance);
		Instance.HandlePostLoad();
	}

	public static void Save() {
		PlayerDataManager.instance.Save(TELEGRAM_CONTROLLER_FILE_NAME, Instance);
	}

	void HandlePostLoad()
	{
        RemoveExpiredTelegrams();

        // Walks the surviving telegrams in list order, so each guest respawns at the slot matching
        // its index. This relies on RemoveExpiredTelegrams having already compacted the list.
        for (int i = m_Telegrams.Count, _i = 0; i > _i; _i++)
		{
            Telegram telegram = m_Telegrams[_i];

            QueueGuestInFrontOfHotel(telegram.senderId, false);

            if (telegram.willNeverExpire)
            {
                continue;
            }

		    // Timers come back from the save without their callbacks, so each one is re-hooked and
		    // resumed from its saved remaining time. Never-expiring tutorial telegrams are left
		    // without a countdown.
		    telegram.expiration.SetOnComplete(onTelegramExpired);
		    telegram.expiration.BeginCountdown(telegram.expiration.timeLeft);
		}

		UpdateGuestWithSpeechBubble();
        UpdateBadgeAndIcon();

		UberDebug.LogChannel("Telegram", "binary time x hours ago = " + DateTime.UtcNow.Subtract(TimeSpan.FromHours(5)).ToBinary());
        UberDebug.LogChannel("Telegram", "Has predefined telegram = " + HasPendingPredefinedTelegram());

        if (!HasPendingPredefinedTelegram()) // Only generate normal telegram if no predefined pending
        {
            int telegramAppearInterval = ProgressionModel.Instance.GetTelegramAppearInterval();
            DateTime lastTelegramTime = DateTime.UtcNow;
            float timeSinceLastTelegram = 0;

            // A stored value of 0 means no arrival was ever recorded. In that case the elapsed
            // time stays 0 and the code below generates one fresh telegram starting from now.
            if (m_LastTelegramTimeBinary != 0)
            {
              lastTelegramTime = DateTime.FromBinary(m_LastTelegramTimeBinary);
              timeSinceLastTelegram = (float)(DateTime.UtcNow.Subtract(lastTelegramTime).TotalSeconds);

              // This is for the editor's sake. This
              // should never become a problem on the device itself.
              if (timeSinceLastTelegram < 0)
              {
                  Debug.LogWarning("Negative time since last arrival = " + timeSinceLastTelegram + " seconds.");
                  // Keep the last telegram arrival time so that we
                  // can re-use all the calculations in the end of this block. We just allow
                  // no telegrams to be generated for one generation interval.
                  timeSinceLastTelegram = 0;
              }
            }

            UberDebug.LogChannel("Telegram", "Time since last arrival = " + timeSinceLastTelegram + " s.");

            if (timeSinceLastTelegram >= 0)
            {
                int telegramsToGenerateCount = 1;
                // Counts the whole arrival intervals missed while away. For example, with an
                // interval of 3600 s and 10000 s elapsed, this gives 2.
                int intervalsSinceLastGeneration = Mathf.FloorToInt(timeSinceLastTelegram / telegramAppearInterval);

                if (timeSinceLastTelegram > 0)
                {
                    int minTelegramsToGenerateCount = 0;
                    int maxTelegramsToGenerateCount = ProgressionModel.Instance.GetMaxTelegramCount();

                    // Limits the missed arrivals to the progression maximum. When 0 seconds have
                    // elapsed, the default of one telegram is kept instead.
                    telegramsToGenerateCount
                      = Mathf.Clamp(intervalsSinceLastGeneration, minTelegramsToGenerateCount,
                            maxTelegramsToGenerateCount);
                }

                int telegramDecayInterval = ProgressionModel.Instance.GetTelegramDecayInterval();

                UberDebug.LogChannel("Telegram", "telegram to generate count = " + telegramsToGenerateCount + "\ntelegram freq = " + telegramAppearInterval + "\ndecay interval = " + telegramDecayInterval);

                // Moves the reference time forward by whole intervals only, so the unfinished part
                // of the current interval still counts toward the next arrival. With the example
                // above, the reference moves 7200 s later, leaving 2800 s already spent.
                DateTime newLastTelegramTime
                  = lastTelegramTime.AddSeconds(telegramAppearInterval * intervalsSinceLastGeneration);
                DateTime currentTelegrameGenerationTime = newLastTelegramTime;

                int telegramsGenerated = 0;

                // Back-fills newest first. Each pass moves the arrival time one interval earlier,
                // so older telegrams have less time left. A telegram whose time has run out is
                // skipped, but the skip still uses up one pass.
                for (; telegramsToGenerateCount > telegramsGenerated; ++telegramsGenerated)
                {
                    // Telegrams that would already have expired by now are not generated at all.
                    DateTime telegramExpiresAt = currentTelegrameGenerationTime.AddSeconds(telegramDecayInterval);
                    // Remaining life is the decay interval minus the time since this telegram
                    // would have arrived. For example, with decay 7200 s and arrival 2800 s ago,
                    // 4400 s are left.
                    int telegramTimeLeft = (int)telegramExpiresAt.Subtract(DateTime.UtcNow).TotalSeconds;

                    if (telegramTimeLeft < 0)
                    {
                        Debug.LogWarning("Negative time left = " + telegramTimeLeft);
                        continue;
                    }

                    // A failure usually means the telegram cap was reached or no eligible guest
                    // exists. Later passes would fail the same way, so the loop stops.
                    if (!GenerateTelegram(telegramTimeLeft))
                    {
                        Debug.LogWarning("Failed to generate telegram.");
                        break;
                    }

                    currentTelegrameGenerationTime
                      = currentTelegrameGenerationTime.AddSeconds(-telegramAppearInterval);
                }

                UberDebug.LogChannel("Telegram", "Telegram generated = " + telegramsGenerated);

                lastTelegramTime = newLastTelegramTime;
                m_LastTelegramTimeBinary = lastTelegramTime.ToBinary();

                Save();
            }

            // The next arrival is one interval after the adjusted reference time. In the example,
            // 3600 − 2800 = 800 s from now.
            DateTime nextTelegramTime = lastTelegramTime.AddSeconds(telegramAppearInterval);
            double timeToNextTelegram = (nextTelegramTime - DateTime.UtcNow).TotalSeconds;

            SetNextTelegramTimer((float)timeToNextTelegram);
        }
	}

    /// <summary>
    /// Marks every configured tutorial guest as Pending. Dictionary.Add throws on a key that
    /// already exists, so this must run only once, against an empty state.
    /// </summary>
    public void InitializePredifinedTelegramStates()
    {
        foreach (var kvp in GameConfig.Instance.guest_telegrams_tutorial)
        {
            Debug.Log("Adding predefined telegram for guest" + kvp.Value["guest_id"]);
            m_PredefinedTelegramStates.Add((int)kvp.Value["guest_id"], PredefinedTelegramState.Pending);
        }
        Save();
    }

	/// <summary>
	/// True while a tutorial guest is still Pending or Received. Guests outside the tutorial set
	/// return false.
	/// </summary>
	public bool HasUnnacceptedPredefinedTelegramForGuest(int guestToCheck)
	{
        if (m_PredefinedTelegramStates.ContainsKey(guestToCheck)
            && m_PredefinedTelegramStates[guestToCheck] != PredefinedTelegramState.Accepted)
        {
            return true;
        }
        return false;
	}

    public bool HasPendingPredefinedTelegramForGuest(int guestToCheck)
    {
        if (m_PredefinedTelegramStates.ContainsKey(guestToCheck)
            && m_PredefinedTelegramStates[guestToCheck] == PredefinedTelegramState.Pending)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True if any tutorial guest is still waiting. With no tutorial entries at all this returns
    /// false, unlike HasPendingPredefinedTelegram.
    /// </summary>
    public bool HasUnnacceptedPredefinedTelegrams()
    {
        bool notAllAccepted = m_PredefinedTelegramStates.Values.Any(x => x != PredefinedTelegramState.Accepted);
        return notAllAccepted;
    }

    private bool HasPendingPredefinedTelegram()
    {
        // Also true when no tutorial states exist yet, so normal arrivals stay off until the
        // tutorial states are set up and all accepted.
        bool hasNotAccepted = m_PredefinedTelegramStates.Count == 0 || m_PredefinedTelegramStates.Values.Any(x => x != PredefinedTelegramState.Accepted);
        return hasNotAccepted;
    }

    /// <summary>
    /// Only a Pending guest moves to Received. Non-tutorial guests are ignored, and any other state
    /// is left unchanged.
    /// </summary>
    private void ReceivePredefinedTelegram(int guestToReceive) // This is called when a telegram received. Should only be called internally.
    {
        if (!m_PredefinedTelegramStates.ContainsKey(guestToReceive))
        {
            return;
        }
        if (m_PredefinedTelegramStates[guestToReceive] != PredefinedTelegramState.Pending)
        {
            Debug.LogWarning("Tried to receive telegram for guest not in state \"Pending\"");
            return;
        }
        m_PredefinedTelegramStates[guestToReceive] = PredefinedTelegramState.Received;
        Save();
    }

    /// <summary>
    /// Marks the guest Accepted even if it was still Pending, in which case it only logs a warning.
    /// Guests outside the tutorial set are ignored.
    /// </summary>
    private void AcceptPredefinedTelegram(int guestToAccept) // This is called after the guest is checked in.
    {
        if (!m_PredefinedTelegramStates.ContainsKey(guestToAccept))
        {
            return;
        }
        if (m_PredefinedTelegramStates[guestToAccept] == PredefinedTelegramState.Pending)
        {
            Debug.LogWarning("Accepting telegram for guest before receiving telegram. State is \"Pending\"");
        }
        m_PredefinedTelegramStates[guestToAccept] = PredefinedTelegramState.Accepted;
        Save();
    }

    /// <summary>
    /// Ends the tutorial flow. Accepting every tutorial guest makes HasPendingPredefinedTelegram
    /// false, and the timer is armed for one full interval so normal arrivals begin.
    /// </summary>
    public void BypassPredefinedTelegram()
    {
        Debug.Log("Bypassing tutorial pre-defined telegrams");
        AcceptAllPredefinedTelegrams();
        // Restart countdown timer for generating non predefined telegrams
        int telegramAppearInterval = ProgressionModel.Instance.GetTelegramAppearInterval();
        SetNextTelegramTimer(telegramAppearInterval);
        Save();
    }

    public void AcceptAllPredefinedTelegrams()
    {
        // Copies the keys first, because writing into a Dictionary while enumerating its Keys
        // directly would throw.
        var guestIds = m_PredefinedTelegramStates.Keys.ToArray();
        for (int i = guestIds.Length, _i = 0; i > _i; _i++)
        {
            int guestId = guestIds[_i];
            m_PredefinedTelegramStates[guestId] = PredefinedTelegramState.Accepted;
        }
    }

    public int GeneratePredefineTelegram() // returns generated guest id for use in event tracking
    {
        int pendingGuestId = -1;
        int pendingGuestStayDuration = -1;
        int pendingGuestStarRequirement = -1;
        int pendingGuestContractReward = -1;
        int pendingGuestExpiration = 0;

        // Reads tutorial rows by integer keys 1 through Count, so the config is expected to number
        // them from 1. The first guest still Pending in that order is the one sent.
        for (int i = 1; i <= GameConfig.Instance.guest_telegrams_tutorial.Count; i++)
        {
            int guestId = GameConfig.Instance.guest_telegrams_tutorial[i].GetAs<string, object, int>("guest_id", 0);
            if (HasPendingPredefinedTelegramForGuest(guestId))
            {
                pendingGuestId = guestId;
                pendingGuestStayDuration = GameConfig.Instance.guest_telegrams_tutorial[i].GetAs<string, object, int>("stay_duration", 0);
                pendingGuestStarRequirement = GameConfig.Instance.guest_telegrams_tutorial[i].GetAs<string, object, int>("star_requirement", 0);
                pendingGuestContractReward = GameConfig.Instance.guest_telegrams_tutorial[i].GetAs<string, object, int>("contract_reward", 0);
                pendingGuestExpiration = GameConfig.Instance.guest_telegrams_tutorial[i].GetAs<string, object, int>("expires", 0);
                break;
            }
        }

        if (pendingGuestId == -1)
        {
            Debug.LogWarning("Trying to generate predefined telegram but no pending guests.");
            return -1;
        }
        // A config "expires" value of 0 makes the telegram never expire. Passing -1 as the time
        // left lets GenerateTelegramForGuest apply the default decay interval.
        GenerateTelegramForGuest(pendingGuestId, -1, pendingGuestStayDuration, pendingGuestStarRequirement, pendingGuestContractReward, pendingGuestExpiration == 0);
        ReceivePredefinedTelegram(pendingGuestId);

        return pendingGuestId;
    }

	void RemoveExpiredTelegrams()
	{
        if (!Grand.Util.Assert.IsNotNull(m_PredefinedTelegramStates, "Dictionary is null, predefined telegram states uninitialised"))
            return;

        // RemoveAll uses IsTelegramExpired, so tutorial telegrams in the Received state survive
        // even when their timer reports expired.
        int removedTelegramsCount = m_Telegrams.RemoveAll(IsTelegramExpired);
		UberDebug.LogChannel("Telegram", "Removing expired telegrams = " + removedTelegramsCount);

		Save();
	}

    private bool IsTelegramExpired(Telegram telegram)
    {
        int senderId = telegram.senderId;
        if (m_PredefinedTelegramStates.ContainsKey(senderId) && m_PredefinedTelegramStates[senderId] == PredefinedTelegramState.Received)
        {
            return false;
        }
        return telegram.IsExpired();
    }

    /// <summary>
    /// Reset drops any countdown already running, so calling this again replaces the pending
    /// arrival instead of adding a second one.
    /// </summary>
    public void SetNextTelegramTimer(float timeSeconds)
	{
        if (m_NextTelegramTimer == null)
        {
            m_NextTelegramTimer = new PersistentTimer();
        }

        m_NextTelegramTimer.Reset();
        m_NextTelegramTimer.SetOnComplete(HandleTelegramTimerCompleted);
        m_NextTelegramTimer.BeginCountdown(timeSeconds);

        UberDebug.LogChannel("Telegram", "Next telegram in = " + timeSeconds + " seconds.");
	}

	/// <summary>
	/// Records the arrival time as now even if GenerateTelegram failed, for example at the cap. It
	/// then re-arms for a full interval, so arrivals keep being retried once per interval.
	/// </summary>
	public void HandleTelegramTimerCompleted(PersistentTimer timer)
	{
		GenerateTelegram();

        m_LastTelegramTimeBinary = DateTime.UtcNow.ToBinary();
        Save();

		int telegramAppearInterval = ProgressionModel.Instance.GetTelegramAppearInterval();
		SetNextTelegramTimer(telegramAppearInterval);
	}

    /// <summary>
    /// Unsubscribes the stash animation so closing the popup does not fly the icon to the HUD. It
    /// pauses expiry so the offer cannot lapse mid-check-in, then checks in to the room currently
    /// selected in the overview UI.
    /// </summary>
    public void CheckInSender(Telegram senderTelegram)
    {
        PopUpController.Instance.OnPopupDismiss -= this.StashTelegram;

        UpdateBadgeAndIcon();
        guestPending = senderTelegram.senderId;
		senderTelegram.expiration.Paused = true;

        SelectedGuestRoom(m_OverviewUIController.CurrentSelectRoom);
    }

	private bool ShouldShowRoomSelectionUI()
	{
		return ProgressionModel.Instance.currentLevel >= 
				GameConfig.Instance.settings.GetAs<string, object, int>("btn_overview_unlock_lv", 0);
	}

	/// <summary>
	/// Resumes the paused countdown if the telegram still exists, then removes this controller's
	/// handlers from the overview controller's selection events.
	/// </summary>
	void SelectionCancelled()
	{
		if (m_Telegrams.Exists(x => x.senderId == guestPending))
		{
			Telegram telegram = m_Telegrams.Find(x => x.senderId == guestPending);
			telegram.expiration.Paused = false;
		}

		// Unsubscribe from room selection events
		m_OverviewUIController.GuestRoomSelected -= SelectedGuestRoom;
		m_OverviewUIController.GuestRoomSelectionCancelled -= SelectionCancelled;
	}

	public void SelectedGuestRoom(IRoomController room)
	{
		RoomIconController.HideAll();

		// The telegram must leave m_Telegrams before CheckInGuest runs. CheckInGuest re-lays out
		// the queue from this list, and that layout would otherwise look up the guest's queue
		// entry after it has been removed.
		if (m_Telegrams.Exists(x => x.senderId == guestPending))
		{
			Telegram telegram = m_Telegrams.First(x => x.senderId == guestPending);
			m_Telegrams.Remove(telegram);

            Save();

			UpdateBadgeAndIcon();

			CheckInGuest(guestPending, room.roomId, telegram.uniqueId, telegram.starRequirements, telegram.stayDuration, telegram.contractReward, telegram.willNeverExpire);

            GameTracker.TrackCheckIn(telegram.uniqueId, room.roomId, ProgressionModel.Instance.currentLevel, JsonMapper.ToJson(GuestRoom.GetRoomsStarRating())); // Track contract accepted

            // Moves a tutorial guest to Accepted after check-in, so its telegram no longer blocks
            // normal arrivals on the next load.
            AcceptPredefinedTelegram(guestPending);
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUEST_CHECKEDIN);

            TrackCheckIn(telegram);
		}
		else
		{
            Debug.Log("Telegram has expired while reserving a room.");
		}
	}

    private void TrackCheckIn(Telegram telegram)
    {
        // Only telegram ids 1 to 4 map to funnel steps (4, 11, 28 and 30). Any other id returns
        // without tracking.
        int telegramCounter = (int)telegram.uniqueId;
        string funnelName = "AcceptGuest" + telegramCounter;
        string funnelDescription = "Successfully accepts guest " + telegramCounter;

        int funnelStep = telegramCounter == 1 ? 4 :
                         telegramCounter == 2 ? 11 :
                         telegramCounter == 3 ? 28 :
                         telegramCounter == 4 ? 30 : -1;

        if (funnelStep == -1)
            return;

        GameTracker.TrackFunnel(funnelName, funnelStep, funnelDescription);
    }

    /// <summary>
    /// A guest's queue slot is the index of its telegram in m_Telegrams. It returns -1 when the
    /// guest has no telegram.
    /// </summary>
    private int FindCurrentQueuePosition(int guestId)
    {
      for (int i = 0; i < m_Telegrams.Count; ++i)
        if (m_Telegrams[i].senderId == guestId)
          return i;

      return -1;
    }

    /// <summary>
    /// Expects the guest's room to be assigned already, because the target room comes from
    /// GuestRoom.RoomIdforGuest. Tapping is disabled so the character cannot reopen the popup on
    /// its way.
    /// </summary>
    void CheckInGuestFromQueue(int guestId)
	{
        CharacterManager cm = hotelCheckInQueue[guestId];
        cm.StopDialogue();

        TappableComponent tappable = cm.GetComponent<TappableComponent>();
        tappable.enabled = false;

        int roomId = GuestRoom.RoomIdforGuest(guestId);
        IRoomController roomController = m_HotelManager.GetRoomControllerById(roomId);

        if (roomController == null)
        {
            Debug.LogWarning("Missing room with id = " + roomId);
            return;
        }

        WaypointTarget roomTarget = roomController.roomTransform.GetComponent<WaypointTarget>();

        if (null == roomTarget || null == roomTarget.waypoint)
        {
            Debug.LogWarning("Missing waypoint target for room = " + roomController.roomId);
            return;
        }

        CharacterNavigation nav = cm.GetComponent<CharacterNavigation>();
        // GuestReachedRoom is subscribed before NavigateTo, so arrival in the room places the
        // character inside it.
        nav.OnComplete += () =>
        {
            GuestReachedRoom(cm);
        };

        nav.NavigateTo(roomTarget.waypoint);

        // The queue entry goes before UpdateGuestPositionsInQueue runs, since the layout looks up
        // characters only for telegrams still in the list.
        hotelCheckInQueue.Remove(cm.GuestId);

        UpdateGuestPositionsInQueue();
        UpdateGuestWithSpeechBubble();
    }

    /// <summary>
    /// Must run while the guest's telegram is still in m_Telegrams, because its queue slot is read
    /// from the list index. The character walks off and destroys itself when navigation completes.
    /// </summary>
    void RemoveGuestFromQueue(int guestId)
    {
        CharacterManager cm = hotelCheckInQueue[guestId];
        cm.StopDialogue();

        TappableComponent tappable = cm.GetComponent<TappableComponent>();
        tappable.enabled = false;

        CharacterNavigation nav = cm.GetComponent<CharacterNavigation>();
        int guestQueuePosition = FindCurrentQueuePosition(guestId);
        nav.NavigateTo(StationWaypoint, m_GuestQueuePositions[guestQueuePosition]);

        nav.OnComplete += () =>
        {
            cm.DestroySelf();
        };

        hotelCheckInQueue.Remove(cm.GuestId);
    }

    /// <summary>
    /// Moves each waiting character to the slot matching its telegram's current index. This
    /// requires a queue entry for every telegram in the list. IsTelegramMaxCount keeps the count
    /// within m_GuestQueuePositions.
    /// </summary>
    void UpdateGuestPositionsInQueue()
    {
        for (int i = 0; i < m_Telegrams.Count; ++i)
        {
            CharacterManager currentCharacter = hotelCheckInQueue[m_Telegrams[i].senderId];
            CharacterNavigation nav = currentCharacter.GetComponent<CharacterNavigation>();
            nav.NavigateTo(m_GuestQueuePositions[i]);
        }
    }

    /// <summary>
    /// Only one guest shows a speech bubble: the one whose telegram has the least time left. Ties
    /// keep the earlier index because the comparison is strict. For example, time left of [300,
    /// 120, 120] makes index 1 speak.
    /// </summary>
    void UpdateGuestWithSpeechBubble()
    {
        if (m_Telegrams.Count == 0)
        {
            return;
        }

        float minTime = m_Telegrams[0].expiration.timeLeft;
        Telegram frontMostTelegram = m_Telegrams[0];
        CharacterManager speakingGuest = hotelCheckInQueue[frontMostTelegram.senderId];
        //First one goes to start speaking
        speakingGuest.StartDialogue();

        //Finds the guest whose telegram expires soonest
        for (int i = 1; i < m_Telegrams.Count; ++i)
        {
            Telegram telegram = m_Telegrams[i];

            if (telegram.expiration.timeLeft < minTime)
            {
                frontMostTelegram = telegram;
                minTime = telegram.expiration.timeLeft;
                speakingGuest.StopDialogue();
                speakingGuest = hotelCheckInQueue[frontMostTelegram.senderId];
                speakingGuest.StartDialogue();
            }
        }
    }

    /// <summary>
    /// Spawns the character at StationWaypoint and sends it to the slot given by its telegram's
    /// index. The telegram must therefore already be in m_Telegrams.
    /// </summary>
    public void QueueGuestInFrontOfHotel(int guestId, bool animated = true)
	{
        int guestQueuePosition = FindCurrentQueuePosition(guestId);

		if (guestQueuePosition >= m_GuestQueuePositions.Length)
		{
            Debug.LogWarning("Index out of range = " + guestQueuePosition);

			return;
		}

        // The config's prefab_name is a path under Resources, loaded and instantiated for this
        // guest.
        string guestPrefabName = GameConfig.Instance.guests[guestId].GetAs<string, object, string>("prefab_name", string.Empty);
        GameObject guestPrefab = Resources.Load<GameObject>(guestPrefabName);
		GameObject newGuestObject = Instantiate(guestPrefab) as GameObject;

		newGuestObject.transform.SetParent(m_CharacterRoot);
		newGuestObject.transform.position = StationWaypoint.transform.position;
		newGuestObject.transform.localScale = guestPrefab.transform.localScale;

		TappableComponent tappable = newGuestObject.GetComponent<TappableComponent>();
		tappable.enabled = true;

		CharacterManager cm = newGuestObject.GetComponentInChildren<CharacterManager>();
		cm.GuestId = guestId;

		cm.SetCharacterState(CharacterManager.CharacterState.CHECKING_IN);
		// The indexer assignment replaces any earlier entry for the same guest id instead of
		// throwing.
		hotelCheckInQueue[guestId] = cm;

        CharacterNavigation nav = newGuestObject.AddComponent<CharacterNavigation>();
		nav.NavigateTo(m_GuestQueuePositions[guestQueuePosition], StationWaypoint);
	}

	/// <summary>
	/// Assigns the room through GuestRoom first, because CheckInGuestFromQueue finds the
	/// destination through that assignment.
	/// </summary>
	public void CheckInGuest(int guestId, int roomId, uint telegramId, int starRequirement, int stayDuration, int contractReward, bool pauseStayTimer)
	{
        GuestData guest = GuestData.Get(guestId);
		guest.Visit();

        GuestRoom.CheckInGuestSkipReservation(guestId, roomId, telegramId, starRequirement, stayDuration, contractReward, pauseStayTimer);
		CheckInGuestFromQueue(guestId);
	}

	/// <summary>
	/// Opens the telegram popup scrolled to the tapped guest's position in the list.
	/// </summary>
	public void GuestInQueueTapped(int guestId)
	{
		//Show telegram popup
        int currentQueuePosition = FindCurrentQueuePosition(guestId);
		GameObject prefab = Resources.Load<GameObject>("TelegramPopup");
		ShowTelegram(prefab, currentQueuePosition);
	}

    public void GuestReachedRoom(CharacterManager characterManager)
	{
		// The hotel manager is only checked as a readiness test here. The room itself is looked up
		// through GuestRoom.
		if (null == m_HotelManager)
		{
			Debug.LogWarning("Missing hotel manager.");
			return;
		}

		int guestId = characterManager.GuestId;
		int roomId = GuestRoom.RoomIdforGuest(guestId);
		IRoomController roomController = GuestRoom.RoomById(roomId);

		if (null == roomController)
		{
			Debug.LogWarning("Missing room with id = " + roomId);
			return;
		}

        CharacterManager.SpawnGuestInRoom(characterManager, roomController.roomTransform);

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUEST_ENTERS_ROOM);
	}

    void UpdateBadgeAndIcon(bool showIcon = false)
	{
	}

    /// <summary>
    /// Unsubscribes itself so a single popup dismissal triggers it only once. The icon flies from
    /// the anchor's screen position to this controller's transform only when the icon is visible
    /// and a hotel camera exists. The icon is hidden either way.
    /// </summary>
    public void StashTelegram(){
        
        PopUpController.Instance.OnPopupDismiss -= this.StashTelegram;

		if (true == TelegramIcon.activeSelf && false == (null == HotelTouchManager.Instance) && false == (null == HotelTouchManager.Instance.hotelCamera))
		{
			Vector3 anchorPosition = HotelTouchManager.Instance.hotelCamera.WorldToScreenPoint(anchor.transform.position);
	        RewardCollectionEffect.Instance.AnimateTelegramFliesToTheHUD(TelegramIcon.GetComponentInChildren<Image>().sprite, 1.5f, anchorPosition , this.transform, this.BumpTelegramHUBButton);
		}

       
        TelegramIcon.SetActive(false);
    }

    void BumpTelegramHUBButton(int amount){
        // Snaps the button to zero scale, then springs it back to its original scale over 0.5 s.
        // Goto(0.05f, true) jumps the tween slightly in and keeps it playing.
        Vector3 xScale = this.transform.localScale;

        this.transform.localScale = Vector3.zero;
        this.transform.DOScale(xScale, .5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);

        UpdateBadgeAndIcon();
    }

	public void HandleClick(GameObject popup)
	{
        ShowTelegram(popup, 0);
	}

    public void HandleClickShowNew(GameObject popup)
    {
        // Telegrams are appended as they are created, so the last index is the newest. An empty
        // list shows the no-telegrams text instead of using index -1.
        ShowTelegram(popup, Instance.telegrams.Count - 1);
    }

    public void ShowTelegram(GameObject popup, int index)
    {
		if (m_Telegrams.Count > 0)
		{           
            TelegramPopupController controller = PopUpController.Instance.ShowPopup<TelegramPopupController>(popup, false, true, false);
            controller.MoveToTop(index);

           // Removing the handler before adding it keeps at most one subscription, even when the
           // popup is opened repeatedly.
           PopUpController.Instance.OnPopupDismiss -= this.StashTelegram;

           PopUpController.Instance.OnPopupDismiss += this.StashTelegram;

            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_OPENED);
        }
        else
        {
            // Positions the message at half the screen width and 80% of the screen height.
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-no-telegrams"),
                new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), 100f, 2f);
        }
    }

    private bool IsTelegramMaxCount()
	{
        // The cap is the smaller of the progression limit and the number of queue slots, so every
        // telegram has a place to stand. For example, a limit of 5 with 4 slots caps the list at
        // 4.
        int maxTelegramsAllowed = Mathf.Min(ProgressionModel.Instance.GetMaxTelegramCount(), m_GuestQueuePositions.Length);
        if (m_Telegrams.Count >= maxTelegramsAllowed)
		{
                        Debug.Log("Telegrams cap reached");
			return true;
		}
	
		return false;
	}

	public float GetTimeLeftToNextTelegramSeconds()
	{
		if (m_NextTelegramTimer == null)
		{
			return 0;
		}

		return m_NextTelegramTimer.timeLeft;
	}

	/// <summary>
	/// Checks run in a fixed order, and the first failing reason is returned. Expiry is reported
	/// before missing rooms, and missing rooms before unmet star requirements.
	/// </summary>
	public CheckInResultType CanCheckInForTelegram(Telegram telegram)
	{
		if (telegram.IsExpired())
		{
			return CheckInResultType.TelegramExpired;
		}

		if (GuestRoom.GetAvailableRooms().Length == 0)
		{
			return CheckInResultType.NoAvailableRoom;
		}

		List<IRoomController> roomsMatchingStarRequirement = GuestRoom.RoomsMatchingStarRequirements(telegram.starRequirements);
		if (roomsMatchingStarRequirement.Count == 0)
		{
			return CheckInResultType.NotMeetingRoomRequirements;
		}

		return CheckInResultType.Success;
	}

	// telegram generation code

    private bool HasTelegramFromGuest(int guestId)
    {
        // SingleOrDefault throws if two telegrams share a sender. GenerateTelegram skips guests
        // who already have one, which keeps it to at most one per guest.
        var sender = m_Telegrams.SingleOrDefault(x => x.senderId == guestId);
        return sender != null;
    }

	private Telegram CreateTelegram(int senderid, int expirySeconds, int stayDuration, int starRequirements, int contractReward, bool willNeverExpire = false)
	{
		Telegram telegram = new Telegram();
        // Pre-increments the shared progression counter, so the telegram's id is the counter's new
        // value, and the next telegram continues from there.
        telegram.uniqueId = ++(ProgressionModel.Instance.lastTelegramId);
		telegram.senderId = senderid;
		telegram.expiration = new PersistentTimer();

        // A never-expiring telegram still gets a PersistentTimer object, but its countdown is
        // never started or hooked.
        telegram.willNeverExpire = willNeverExpire; // Pre-defined telegram
        if (!telegram.willNeverExpire)
        {
            telegram.expiration.SetOnComplete(onTelegramExpired);
            telegram.expiration.BeginCountdown(expirySeconds);
        }

        telegram.stayDuration = stayDuration;
		telegram.starRequirements = starRequirements;
        telegram.contractReward = contractReward;

		// Appending makes the new telegram the last queue slot. Its character is placed there by
		// QueueGuestInFrontOfHotel.
		m_Telegrams.Add(telegram);

        UberDebug.LogChannel("Telegram", "Added new telegram = " + telegram.ToString());

		return telegram;
	}

	// return if telegram is generated sucessfully
	private bool GenerateTelegram(int timeLeftSeconds = -1)
	{
        // Stops before any work when the list is at the cap. That cap is also what HandlePostLoad
        // relies on to end its back-fill.
        if (IsTelegramMaxCount())
        {
            Debug.LogWarning("Has maxed out telegram count = " + m_Telegrams.Count);
            return false;
        }

        int totalProbability = 0;

		int currentFloor = ProgressionModel.Instance.currentHotelLevel;

		m_CurrentFloorGuestList.Clear();
		GuestStaticData.GetAllNonAlloc(m_CurrentFloorGuestList, currentFloor, true);

        List<GuestStaticData> potentialGuests = new List<GuestStaticData>();
        List<int> cumulativeProbabilities = new List<int>();

		GuestStaticData pickedGuest = null;

        // A guest is eligible only if its rarity has a non-zero appearance percent, it is not
        // checked in, and it has no open telegram. Each eligible guest adds its percent to a
        // running total, giving cumulative thresholds.
        for (int i = m_CurrentFloorGuestList.Count, _i = 0; i > _i; _i++)
		{
            pickedGuest = m_CurrentFloorGuestList.ElementAt(_i);
            int currentGuestProbability = GameConfig.Instance.guest_rarity[pickedGuest.rarity].GetAs<string, object, int>("telegram_appear_percent", 0);

			if (currentGuestProbability == 0)
			{
				continue;
			}

			if (true == GuestRoom.IsGuestCheckedIn(pickedGuest.guestId))
			{
                UberDebug.LogChannel("Telegram", "Guest id = " + pickedGuest.guestId + " already checked in.");
                continue;
            }

            if (HasTelegramFromGuest(pickedGuest.guestId))
            {
                continue;
            }

            totalProbability += currentGuestProbability;
            cumulativeProbabilities.Add(totalProbability);
            potentialGuests.Add(pickedGuest);
		}

        UberDebug.LogChannel("Telegram", "Total guests in pool = " + potentialGuests.Count);

        // Unity's integer Random.Range excludes the upper bound, giving 0 to total−1. For example,
        // weights 50 and 30 give thresholds 50 and 80. A roll of 62 first reaches threshold 80,
        // which picks the second guest.
        int randomPercent = UnityEngine.Random.Range(0, totalProbability);
        UberDebug.LogChannel("Telegram", "Random percentile = " + randomPercent + ", from total = " + totalProbability);

        // pickedGuest is cleared here so that an empty pool, where the loop below never matches,
        // is reported as a failure.
        pickedGuest = null;
        for (int i = 0; i < cumulativeProbabilities.Count; i++)
        {
            if (cumulativeProbabilities[i] >= randomPercent)
            {
                pickedGuest = potentialGuests[i];

                // Telegram relaxation. the first 2 generated telegrams get a fixed star requirement of 2
                int expirySeconds = -1;
                // The uint count minus the int count is computed as a long, so the result cannot
                // wrap. While fewer than 2 normal telegrams have been generated, the value 2 is
                // passed in the star-requirement position. Otherwise -1 keeps the calculated
                // requirement.
                if (2 > (m_TelegramGeneratedCount - m_PredefinedTelegramStates.Count))
                {
                    expirySeconds = 2;
                }
                GenerateTelegramForGuest(pickedGuest.guestId, timeLeftSeconds, -1, expirySeconds);
                break;
            }
        }
		potentialGuests.Clear();
        cumulativeProbabilities.Clear();

		if (pickedGuest == null)
		{
			Debug.LogWarning("Wrong probability calculation.");
			return false;
		}
        return true;
	}

    /// <summary>
    /// Any argument left at -1 falls back to a computed value. The stay duration and star
    /// requirement are always calculated, then replaced by predefined values when given. The reward
    /// is calculated from the final stay and stars.
    /// </summary>
    public void GenerateTelegramForGuest(int guestid, int timeLeftSeconds = -1, int predefineStayDuration = -1, int predefinedStarRequirement = -1, int predefinedContractReward = -1, bool willNeverExpire = false)
    {
        // "Convert" time left on a telegram to expiration duration.
        int expirySeconds = timeLeftSeconds == -1 ? ProgressionModel.Instance.GetTelegramDecayInterval() : timeLeftSeconds;

        // Star Requirements
        int starRequirement = CalculateStarRequirement(guestid);

        // Stay Duration
        int stayDuration = CalculateStayDuration(guestid);
        if (predefineStayDuration != -1)
        {
            stayDuration = predefineStayDuration;
        }

        if (predefinedStarRequirement != -1)
        {
            starRequirement = predefinedStarRequirement;
        }

        // Contract Reward
        int contractReward = 0;
        if (predefinedContractReward != -1)
        {
            contractReward = predefinedContractReward;
        }
        else
        {
            contractReward = CalculateContractReward(guestid, stayDuration, starRequirement, ProgressionModel.Instance.currentHotelLevel);
        }

        // The telegram must be in the list before QueueGuestInFrontOfHotel, since the guest's slot
        // comes from the telegram's index.
        Telegram telegram = CreateTelegram(guestid, expirySeconds, stayDuration, starRequirement, contractReward, willNeverExpire);
        UpdateBadgeAndIcon(true);

        //"Total telegrams generated" events
        if(uint.MaxValue > m_TelegramGeneratedCount)
        {
            m_TelegramGeneratedCount++;
        }
        Save();
        GameTracker.TrackTelegramReceive(guestid, starRequirement, (int)telegram.uniqueId, ProgressionModel.Instance.currentLevel, stayDuration, expirySeconds, 0, contractReward, JsonMapper.ToJson(GuestRoom.GetRoomsStarRating()));

        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TELEGRAM_ARRIVED);

        // Dispatch message to all listeners that a telegram has arrived
        OnTelegramGenerated.Invoke();

        QueueGuestInFrontOfHotel(guestid, true);
        UpdateGuestWithSpeechBubble();
    }

    /// <summary>
    /// Interpolates the stay length linearly between the rarity's min and max durations across its
    /// player-level range, without clamping. It then rounds down to a half hour. For example,
    /// 3600–14400 s over levels 1–21 at level 6 gives 6300, which becomes 5400.
    /// </summary>
    private int CalculateStayDuration(int guestId)
    {
        GuestStaticData guestStaticData = GuestStaticData.Get(guestId);
        if (guestStaticData == null)
        {
            return 0;
        }
        int rarity = guestStaticData.rarity;

        float minStayDuration = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("min_stay_duration"); //Min stay duration
        float maxStayDuration = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("max_stay_duration"); //Max stay duration
        float minPlayerLevel = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("min_player_level"); // Min level of player
        float maxPlayerLevel = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("max_player_level"); // Max level of player

        float m = (maxStayDuration - minStayDuration) / (maxPlayerLevel - minPlayerLevel);
        float c = minStayDuration - m * minPlayerLevel;
        int playerLevel = ProgressionModel.Instance.currentLevel;
        float stayDuration = m * playerLevel + c;
        int stayDurationInt = (int) stayDuration;

        int stayDurationTruncated = stayDurationInt - (stayDurationInt % 1800); // Autoround stay duration down to nearest 1/2 hour

        return stayDurationTruncated;
    }

    /// <summary>
    /// Both bounds are capped at the best room star available. Adding 1 makes the integer
    /// Random.Range inclusive. For example, room max 3 with config 2–5 yields 2 or 3. If the max
    /// room star is 0, this returns 0.
    /// </summary>
    private int CalculateStarRequirement(int guestId)
    {
        int rarity = GameConfig.Instance.guests[guestId].GetAs<string, object, int>("guest_rarity", 0); // Guest star rating
        int maxRoomStarRange = ProgressionModel.Instance.MaxRoomStar(); // Max star of occupied rooms

        if (maxRoomStarRange == 0)
        {
            Debug.LogWarning("Max room star is 0");
            return 0;
        }

        int minStarRequirementConst = GameConfig.Instance.guest_rarity[rarity].GetAs<string, object, int>("min_star_requirement", 0);
        int maxStarRequirementConst = GameConfig.Instance.guest_rarity[rarity].GetAs<string, object, int>("max_star_requirement", 0);

        int minStarRequirement = Math.Min(maxRoomStarRange, minStarRequirementConst);
        int maxStarRequirement = Math.Min(maxRoomStarRange, maxStarRequirementConst);

        return UnityEngine.Random.Range(minStarRequirement, maxStarRequirement + 1);
    }

    /// <summary>
    /// Returns 0 when guest data, static data or level data is missing. The per-minute coin rate
    /// comes from the level data for guest level + 1.
    /// </summary>
    private int CalculateContractReward(int guestId, int stayDuration, int starRequirement, int unlockedFloors)
    {
        GuestData guestData = GuestData.Get(guestId);
        if (guestData == null || guestData.staticData == null)
        {
            return 0;
        }

        int guestLevel = guestData.level + 1;

        if (guestLevel <= 0)
        {
            return 0;
        }

        GuestLevelStaticData guestLevelData = guestData.staticData.GetLevelData(guestLevel);
        if (guestLevelData == null)
        {
            return 0;
        }

        float coinBonus = guestLevelData.sc1PerMinute;

        int rarity = GameConfig.Instance.guests[guestId].GetAs<string, object, int>("guest_rarity", 0);
        //Star requirement
        float starRequirementMultiplier = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("Star Requirement Multiplier");
        //Floor Multiplier
        float floorMultiplier = GameConfig.Instance.guest_rarity[rarity].GetAsFloat<string, object>("Floor Multiplier");

        // debug
        UberDebug.LogChannel("Contract", string.Format("{0} * (1 + ({1} * ({2} - 1))) * (1 + ({3} * ({4} - 1))) * {5} / 60",
                        coinBonus, starRequirementMultiplier, starRequirement, floorMultiplier, unlockedFloors, stayDuration));

        // formula
        float totalCoin = coinBonus * (1 + (starRequirementMultiplier * (starRequirement - 1))) * (1 + (floorMultiplier * (unlockedFloors - 1))) * stayDuration / 60;

        // Each star above 1 and each floor above 1 scales the reward by its multiplier, and
        // seconds are turned into minutes. For example, 2 coins/min, multiplier 0.5 at 3 stars,
        // 0.2 at 2 floors, over 3600 s gives 2·2·1.2·60 = 288.
        return Mathf.RoundToInt(totalCoin);
    }

    void onTelegramExpired(PersistentTimer self)
	{
		foreach (Telegram t in m_Telegrams)
		{
			// Finds the telegram that owns the timer that fired. Received tutorial telegrams are
			// ignored, so they wait until check-in.
			if (t.expiration == self)
			{

                // If telegram belonging to predefined telegram and generated telegram state is received, don't expire telegram
                if (m_PredefinedTelegramStates.ContainsKey(t.senderId) && m_PredefinedTelegramStates[t.senderId] == PredefinedTelegramState.Received)
                {
                    return;
                }

                Debug.Log("Telegram expired for sender " + t.senderId);

				// The character leaves before the telegram is removed, because its walk starts
				// from the slot given by its current list index.
				RemoveGuestFromQueue(t.senderId);

                m_Telegrams.Remove(t);
                UpdateGuestPositionsInQueue();
                UpdateGuestWithSpeechBubble();

                Save();

				UpdateBadgeAndIcon();
                // Returning right after Remove keeps the foreach from advancing over a list that
                // has just changed, which would throw.
                return;
			}
		}
	}

    #region ITutorialItem_implementation

	/// <summary>
	/// Gives the tutorial the anchor's world position, the icon's transform and a unit scale.
	/// </summary>
	public Vector3 GetAnchorPosition()
	{
		return anchor.transform.position;
	}

	public Transform GetTransform()
	{
		return TelegramIcon.transform;
	}

	public float GetScaleMultiplier()
	{
		return 1.0f;
	}

	#endregion
}
