/*
 * Places a world-space overview panel and a room-service status indicator over a room's box
 * collider, and keeps the panel in step with guest and score changes. Initialize builds both
 * objects from Resources prefabs, registers with the overview and room-service controllers, pushes
 * the first score and status, and subscribes to GuestRoom and panel icon events. Reset undoes the
 * subscriptions and destroys both objects, and it runs at the start of Initialize and on destroy.
 * The current RoomStatusInfo is the shared state that the guest filters and check-out read.
 */
using UnityEngine;

[RequireComponent (typeof (IRoomController), typeof (UnlockRoomManager))]
public class RoomOverviewController : MonoBehaviour
{
	[SerializeField] private BoxCollider m_RoomCollider;

	private Canvas m_OverviewCanvas;
	private OverviewUIController m_OverviewController;
	private IRoomController m_RoomController;
	private UnlockRoomManager m_UnlockRoomManager;
    private RoomStatusInfo m_CurrentStatusInfo;
    private RoomServiceStatusIndicator m_RoomServiceStatusIndicator;
    
    public OverviewRoomUI OverviewUi { get; private set; }
    /// <summary>
    /// Reads the guest id from the status last stored by UpdateStatusInfo or OnRoomReserved.
    /// </summary>
    public int GuestID { get { return m_CurrentStatusInfo.guestId; } }

	/// <summary>
	/// Call only after m_RoomCollider is set, because both objects are sized and placed from its
	/// bounds.
	/// </summary>
	public void Initialize (OverviewUIController overviewController, RoomServiceController roomServiceController)
	{
		// Force clear listeners and resources
        Reset ();

		m_OverviewCanvas = overviewController.worldCanvas;
		m_OverviewController = overviewController;
		m_RoomController = GetComponent<IRoomController> ();
		m_UnlockRoomManager = GetComponent<UnlockRoomManager> ();

        OverviewRoomUI _overviewPrefab = Resources.Load<OverviewRoomUI>( "OverViewUI" );

        // If the prefab fails to load, no panel is made, registered or subscribed, and later calls
        // that touch OverviewUi depend on it existing.
        if ( _overviewPrefab )
        {
			OverviewUi = Instantiate (_overviewPrefab);			
			var canvasTransform = m_OverviewCanvas.transform;

			OverviewUi.transform.SetParent (canvasTransform);
            OverviewUi.transform.localScale = _overviewPrefab.transform.localScale;
            
			RectTransform _rt = OverviewUi.GetComponent<RectTransform>();
			// The panel matches the collider's x/y extent, for example a box of size (4,3,2) gives
			// a sizeDelta of (4,3).
			_rt.sizeDelta = new Vector2( m_RoomCollider.bounds.size.x, m_RoomCollider.bounds.size.y );

            Vector3 _colliderCenter = m_RoomCollider.bounds.center;
            // Sets z 0.01 below the box's near face so the panel sits just outside it: a center of
            // (2,1,5) with depth 2 puts the panel at (2,1,3.99).
            float _colliderMinZ = m_RoomCollider.bounds.min.z - 0.01f;
            OverviewUi.transform.position = new Vector3(_colliderCenter.x, _colliderCenter.y, _colliderMinZ);


			m_OverviewController.Add (this);

			// The first fill forces a score recalculation, while RefreshUI later uses the cached
			// value.
			UpdateScoreInfo (true);
			UpdateStatusInfo ();

			Show (OverviewUIController.OverviewStyle.STAR);

			// Detach and reattach listeners for good measure
			GuestRoom.OnGuestCheckedOut -= OnGuestUpdate;
			GuestRoom.OnGuestCheckingOut -= OnGuestUpdate;
			GuestRoom.OnGuestCheckedIn -= OnGuestCheckedIn;
			
			// Removing each handler first keeps a single subscription even if Initialize runs more
			// than once.
			GuestRoom.OnGuestCheckedOut += OnGuestUpdate;
			GuestRoom.OnGuestCheckingOut += OnGuestUpdate;
			GuestRoom.OnGuestCheckedIn += OnGuestCheckedIn;

			OverviewUi.OnIconCheckInClicked -= CheckInGuest;
			OverviewUi.OnIconCheckOutClicked -= CheckOutGuest;

			OverviewUi.OnIconCheckInClicked += CheckInGuest;
			OverviewUi.OnIconCheckOutClicked += CheckOutGuest;
        }

		RoomServiceStatusIndicator _roomServiceIndicatorPrefab = Resources.Load<RoomServiceStatusIndicator>( "RoomServiceStatusUI" );

        if ( _roomServiceIndicatorPrefab != null )
        {
            RoomServiceStatusIndicator _newStatusIndicator = Instantiate(_roomServiceIndicatorPrefab);
			m_RoomServiceStatusIndicator = _newStatusIndicator;

			m_RoomServiceStatusIndicator.transform.SetParent (roomServiceController.worldCanvas.transform);
            m_RoomServiceStatusIndicator.transform.localScale = _overviewPrefab.transform.localScale;
            
			RectTransform _rt = m_RoomServiceStatusIndicator.GetComponent<RectTransform>();
			_rt.sizeDelta = new Vector2( m_RoomCollider.bounds.size.x, m_RoomCollider.bounds.size.y );

            Vector3 _colliderCenter = m_RoomCollider.bounds.center;
            float _colliderMinZ = m_RoomCollider.bounds.min.z - 0.01f;
			m_RoomServiceStatusIndicator.transform.position = new Vector3(_colliderCenter.x, _colliderCenter.y, _colliderMinZ);

			// The indicator is keyed by this room's id on the room-service controller.
			roomServiceController.AddStatusIndicator (m_RoomController.roomId, m_RoomServiceStatusIndicator.GetComponent<RoomServiceStatusIndicator>());
        }
	}

	/// <summary>
	/// Both objects are nulled after Destroy, so a repeat call from OnDestroy or Initialize skips
	/// them.
	/// </summary>
	public void Reset ()
	{
        // Remove listeners and release resources
        GuestRoom.OnGuestCheckedOut -= OnGuestUpdate;
        GuestRoom.OnGuestCheckingOut -= OnGuestUpdate;
        GuestRoom.OnGuestCheckedIn -= OnGuestCheckedIn;

        // Unity's bool test is false for destroyed objects as well as for null.
        if ( OverviewUi )
        {
			OverviewUi.OnIconCheckInClicked -= CheckInGuest;
			OverviewUi.OnIconCheckOutClicked -= CheckOutGuest;

			Destroy( OverviewUi.gameObject );
            OverviewUi = null;
        }

		if (m_RoomServiceStatusIndicator)
        {
			Destroy( m_RoomServiceStatusIndicator.gameObject );
			m_RoomServiceStatusIndicator = null;
        }
	}

	public int GetRoomId ()
	{
		return m_RoomController.roomId;
	}

	private void OnDestroy ()
	{
		Reset ();
	}

	/// <summary>
	/// After this call, Initialize cannot size or place the UI until UpdateColliderReference
	/// supplies a collider.
	/// </summary>
	public void CleanColliderReference ()
	{
		m_RoomCollider = null;
	}

	/// <summary>
	/// A null collider is rejected with a warning, and the old reference stays in place.
	/// </summary>
	public void UpdateColliderReference (BoxCollider roomCollider)
	{
		if (null == roomCollider) {
			Debug.LogWarning ("Missing Collider. Cannot update room collider referefnce.");
			return;
		}

		m_RoomCollider = roomCollider;
	}

	/// <summary>
	/// Builds the waiting status locally for a matching room instead of querying GuestRoom.
	/// </summary>
	private void OnRoomReserved (int roomId, int guestId )
	{
		if ( roomId == m_RoomController.roomId )
		{
			RoomStatusInfo _info = new RoomStatusInfo ();
            _info.roomStatus = RoomStatusInfo.RoomStatus.WAITING_TO_CHECK_IN;
			_info.guestId = guestId;
			_info.roomId = roomId;

			OverviewUi.UpdateRoomStatusInfo (_info);
            m_CurrentStatusInfo = _info;
		}
	}

    /// <summary>
    /// Refreshes only for the guest held in the stored status, so another room's checkout events
    /// are ignored.
    /// </summary>
    private void OnGuestUpdate( int guestId )
    {
        if ( m_CurrentStatusInfo.guestId == guestId )
        {
			UpdateStatusInfo ();
        }
    }

	/// <summary>
	/// Refreshes without a guest filter, because before a check-in the stored status may not yet
	/// hold the arriving guest's id.
	/// </summary>
	private void OnGuestCheckedIn(int guestId)
    {
		UpdateStatusInfo ();
    }

	private void OnRoomStatusChanged( int roomId )
	{
        if ( m_CurrentStatusInfo.roomId == roomId )
        {
			UpdateStatusInfo ();
        }
	}
    
	private void UpdateScoreInfo (bool forceRecalculate = false)
	{
		// When the unlock manager reports the room locked, the panel is hidden and no score is
		// pushed.
		var hasUnlocked = m_UnlockRoomManager.locked;
		OverviewUi.gameObject.SetActive( !hasUnlocked );

		if (hasUnlocked)
			return;

		OverviewUi.UpdateScoreInfo( m_RoomController.GetScoreInfo(forceRecalculate), m_RoomController.level );
	}

    /// <summary>
    /// Asks GuestRoom for this room's status and stores it, so GuestID and the event filters follow
    /// it.
    /// </summary>
    private void UpdateStatusInfo()
    {
        m_CurrentStatusInfo = GuestRoom.GetRoomStatusInfo(m_RoomController.roomId);
		OverviewUi.UpdateRoomStatusInfo (m_CurrentStatusInfo);
    }

	public void Show (OverviewUIController.OverviewStyle style)
	{
		OverviewUi.Show (style);
	}

	public void RefreshUI ()
	{
		UpdateScoreInfo(false);
		UpdateStatusInfo ();
	}

    private void CheckInGuest()
    {
    }

    /// <summary>
    /// Completes checkout for the guest in the stored status.
    /// </summary>
    public void CheckOutGuest()
    {
        GuestRoom.CompleteGuestCheckout(m_CurrentStatusInfo.guestId);
    }
}
