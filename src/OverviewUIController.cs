/*
 * Runs the hotel overview screen. It keeps a list of registered rooms and a map from room id to
 * room, switches how all of them are displayed, and while enabled shows the world canvas and pans
 * the camera to the overview anchor. ShowCheckInUI starts room choice for a telegram: only rooms
 * that meet its star requirements stay lit and selectable, and the recommended room is
 * highlighted. OnSelectRoom raises GuestRoomSelected, while the back and close buttons raise
 * GuestRoomSelectionCancelled, and then HideCheckInUI disables the object and ends the overview
 * camera mode. Rooms must be registered with Add before ShowCheckInUI looks them up by id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class OverviewUIController : MonoBehaviour
{
	public enum OverviewStyle
	{
		STAR = 0,
		STYLE = 1,
		STATUS = 2
	}

	public delegate void SelectedGuestRoom(IRoomController room);
	public event SelectedGuestRoom GuestRoomSelected = delegate { };

	public event System.Action GuestRoomSelectionCancelled;

	/// <summary>
	/// Looks up the room by the highlighted overview's id, so a room must be highlighted when this
	/// is read.
	/// </summary>
	[HideInInspector]
	public IRoomController CurrentSelectRoom
	{
		get { return GuestRoom.RoomById(CurrentHighlightedRoom.GetRoomId()); }
	}

	public Canvas worldCanvas
	{
		get { return m_WorldCanvas; }
	}

	[SerializeField]
	private Canvas m_WorldCanvas;

	[SerializeField]
	private Canvas m_IconCanvas;

	[SerializeField]
	OverviewRoomCheckInPanel m_CheckInPanel;

	[SerializeField]
	private Button m_TelegramButton;

	[SerializeField]
	private Image m_OverviewOverlay;

	[SerializeField]
	private Button m_BackButton;

	[SerializeField]
	private Button m_CloseButton;

	[SerializeField]
	private GameObject m_RoomSelectionHeader;

	[SerializeField]
	private Toggle m_StarToggle;

	[SerializeField]
	private TMP_Text m_HeaderText;

	[SerializeField]
	private Transform m_OverviewCameraAnchor;

	[HideInInspector]
	public RoomOverviewController CurrentHighlightedRoom;

	/// <summary>
	/// Only the first instance to wake is kept, and StaticClean clears it.
	/// </summary>
	static OverviewUIController m_Instance;

	[StaticClean]
	public static void StaticClean()
	{
		m_Instance = null;
	}

	List<RoomOverviewController> m_ListOfRooms = new List<RoomOverviewController>();
	/// <summary>
	/// The list keeps registration order and membership, while the map serves the room-id lookups
	/// in ShowCheckInUI.
	/// </summary>
	Dictionary<int, RoomOverviewController> m_RoomIdToOverview = new Dictionary<int, RoomOverviewController>();


	void Awake()
	{
		if (m_Instance == null)
		{
			m_Instance = this;
		}
	}

	void Start()
	{
		// Puts every room registered by this point into star view.
		OnStyleChangeStar(true);

		m_HeaderText.text = TextManager.Instance.GetText("room_overview-select_room_check_in");
	}


	void OnEnable()
	{
		m_WorldCanvas.gameObject.SetActive(true);
		HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.OVERVIEW);
		m_IconCanvas.gameObject.SetActive(false);
		m_OverviewOverlay.raycastTarget = false;

		m_RoomSelectionHeader.gameObject.SetActive(false);
		m_CheckInPanel.gameObject.SetActive(false);

		// The handler is subscribed before the pan begins, so the pan's completion switches the
		// touch manager into overview mode.
		HotelTouchManager.Instance.OnAutoPanCameraCompleted += this.EngageOverviewScreenMode;
		HotelTouchManager.Instance.PanCameraToTarget(m_OverviewCameraAnchor, false, 0.0f, false, HotelTouchManager.ViewMode.SELECTION);

		RefreshUI();


		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.OVERVIEW_SCREEN_SHOWN);
	}

	void EngageOverviewScreenMode()
	{
		// The handler unsubscribes itself, so it runs once for each enable.
		HotelTouchManager.Instance.OnAutoPanCameraCompleted -= this.EngageOverviewScreenMode;
		HotelTouchManager.Instance.BeginOverviewScreen();
	}

	/// <summary>
	/// A repeated Add leaves the list unchanged but replaces the map entry for that room id. The
	/// handler is removed before it is added so that repeated calls never subscribe it twice.
	/// </summary>
	public void Add(RoomOverviewController roomOverview)
	{
		if (!m_ListOfRooms.Contains (roomOverview)) 
		{
			m_ListOfRooms.Add (roomOverview);
		}

		m_RoomIdToOverview [roomOverview.GetRoomId ()] = roomOverview;

		roomOverview.OverviewUi.OnRoomClicked -= OnRoomHighlighted;
		roomOverview.OverviewUi.OnRoomClicked += OnRoomHighlighted;
	}

	/// <summary>
	/// Only the collections are emptied; the click handlers already attached to room UIs stay
	/// subscribed.
	/// </summary>
	public void Clear()
	{
		m_ListOfRooms.Clear ();
		m_RoomIdToOverview.Clear ();
	}

	public bool ContainsOverview(RoomOverviewController roomOverview)
	{
		return m_ListOfRooms.Contains (roomOverview);
	}

	void OnDisable()
	{
		m_WorldCanvas.gameObject.SetActive(false);

		m_IconCanvas.gameObject.SetActive(true);
	}

	/// <summary>
	/// These are toggle callbacks: only the toggle being switched on applies its style, and a call
	/// with false changes nothing.
	/// </summary>
	public void OnStyleChangeStar(bool isOn)
	{
		if (isOn)
		{
			for (int i = 0; i < m_ListOfRooms.Count; ++i)
			{
				m_ListOfRooms[i].Show(OverviewStyle.STAR);
			}
		}

	}


	public void OnStyleChangeStyle(bool isOn )
	{
		if (isOn)
		{
			for (int i = 0; i < m_ListOfRooms.Count; ++i)
			{
				m_ListOfRooms[i].Show(OverviewStyle.STYLE);
			}
		}
	}


	public void OnStyleChangeGuest(bool isOn)
	{
		if (isOn)
		{
			for (int i = 0; i < m_ListOfRooms.Count; ++i)
			{
				m_ListOfRooms[i].Show(OverviewStyle.STATUS);
			}
		}

        // This tutorial event is sent even when isOn is false.
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.OVERVIEW_GUEST_STAY_DURATION_SHOWN);
	}

	void RefreshUI()
	{
		for (int i = 0; i < m_ListOfRooms.Count; ++i)
		{
			RoomOverviewController room = m_ListOfRooms[i];
			room.OverviewUi.ShowHighlight(false);
			room.OverviewUi.EnableLightMask(true);
			room.OverviewUi.EnableOverviewSelectionOfRoom(false);
			room.OverviewUi.AllowClickingRoomStatusIcon = true;
			// The highlight is cleared inside the loop, so with no registered rooms the previous
			// CurrentHighlightedRoom remains.
			CurrentHighlightedRoom = null;
			room.RefreshUI();
		}
	}

	public void ShowCheckInUI(Telegram telegram)
	{
		m_CloseButton.gameObject.SetActive(false);

		gameObject.SetActive(true);
		m_RoomSelectionHeader.gameObject.SetActive(true);
		m_CheckInPanel.EnableSelectRoomButton(false);

		// All rooms are dimmed and their status icons blocked first, and then only the rooms that
		// meet the requirements are lit and made selectable again.
		for (int i=0;i< m_ListOfRooms.Count;++i)
		{
			RoomOverviewController room = m_ListOfRooms[i];
			room.OverviewUi.EnableLightMask(false);
			room.OverviewUi.AllowClickingRoomStatusIcon = false;
		}

		IRoomController recommended;
		List<IRoomController> recommendedRooms = GuestRoom.RoomsMatchingStarRequirements(telegram.starRequirements, out recommended);

		for (int i = 0; i < recommendedRooms.Count; ++i)
		{
			IRoomController room = recommendedRooms[i];
			// The map indexer throws if a matching room was never registered with Add.
			RoomOverviewController overview = m_RoomIdToOverview[room.roomId];
			overview.OverviewUi.EnableLightMask(true);
			overview.OverviewUi.EnableOverviewSelectionOfRoom(true);
		}

		if (recommended != null)
		{
			RoomOverviewController overview = m_RoomIdToOverview[recommended.roomId];
			OnRoomHighlighted(overview.OverviewUi);
		}
		else
		{
			// Null matches no room's OverviewUi, so every highlight is removed and
			// CurrentHighlightedRoom becomes null.
			OnRoomHighlighted(null);
		}
		

		//Show popup
		m_CheckInPanel.SetWithTelegram(telegram);

		// The overlay now catches raycasts while a room is being chosen; OnEnable turns this off
		// again.
		m_OverviewOverlay.raycastTarget = true;
		m_StarToggle.isOn = true;
	}

	public void HideCheckInUI()
	{
		HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);

		gameObject.SetActive(false);
		m_CloseButton.gameObject.SetActive(true);

		HotelTouchManager.Instance.EndOverviewScreen();

	}

	/// <summary>
	/// Highlights the room whose UI is roomUI and clears every other room. The select button and
	/// tutorial event fire only when the highlight moves to a different room, so clicking the same
	/// room again changes nothing. A roomUI that was never registered clears the selection.
	/// </summary>
	public void OnRoomHighlighted(OverviewRoomUI roomUI)
	{
		RoomOverviewController overviewSelected = null;
		for (int i=0;i< m_ListOfRooms.Count;++i)
		{
			RoomOverviewController overview = m_ListOfRooms[i];
			if (overview.OverviewUi == roomUI)
			{
				// If the room changed, highlight it.
				if (CurrentHighlightedRoom != overview)
				{
					CurrentHighlightedRoom = overview;

					overview.OverviewUi.ShowHighlight(true);

					m_CheckInPanel.EnableSelectRoomButton(true);

					TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.GUESTROOM_SELECTED);
				}

				overviewSelected = overview;
			}
			else
			{
				overview.OverviewUi.ShowHighlight(false);
			}
		}

		CurrentHighlightedRoom = overviewSelected;
	}

	/// <summary>
	/// Does nothing when no room is highlighted, so the check-in view stays open.
	/// </summary>
	public void OnSelectRoom()
	{
		if (null != CurrentHighlightedRoom)
		{
			if (this.GuestRoomSelected != null)
			{
				IRoomController room = GuestRoom.RoomById(CurrentHighlightedRoom.GetRoomId());
				this.GuestRoomSelected(room);
			}
			HideCheckInUI();
		}
	}


	public void BackButtonClicked()
	{
		// Invokes the telegram button's click handlers before raising the cancel event and hiding
		// the view.
		m_TelegramButton.onClick.Invoke();

		if (this.GuestRoomSelectionCancelled != null)
		{
			this.GuestRoomSelectionCancelled();
		}
		HideCheckInUI();
	}

	public void CloseButtonClicked()
	{
		if (this.GuestRoomSelectionCancelled != null)
		{
			this.GuestRoomSelectionCancelled();
		}
		HideCheckInUI();
	}
}
