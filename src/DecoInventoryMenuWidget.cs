/*
 * Builds one item widget for each deco entry on the selected tab. It filters and orders the
 * entries, shows or hides widgets by HideFlags, and slides the panel in and out. Initialize stores
 * the inventory, the progression and an outer controller, loads all static data, hides the panel
 * at once, subscribes to InventoryUpdated and builds the widgets; a tab click rebuilds them. It
 * acts as the controller for its own widgets, combining its own drag switch with the outer
 * controller, and relays each widget's OnDragOut. Inventory updates change the counters on
 * existing widgets without a rebuild.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class DecoInventoryMenuWidget : MonoBehaviour, IDecoInventoryController
{
	public event Action<DecoInventoryItemWidget> OnDragOut = delegate
	{ 
		// noops 
	};

	/// <summary>
	/// Sort keys for a guest deco, read by GuestDecoSortComparer in field order.
	/// </summary>
	private struct GuestDecoSortInfo
	{
		public int guestUnlockFloor;
		public int guestRarity;
		public int guestId;
		public int decoUnlockGuestLevel;
		public int decoUnlockLevel;

		public GuestDecoSortInfo(int guestUnlockFloor, int guestRarity, int guestId, int decoUnlockGuestLevel, int decoUnlockLevel)
		{
			this.guestUnlockFloor = guestUnlockFloor;
			this.guestRarity = guestRarity;
			this.guestId = guestId;
			this.decoUnlockGuestLevel = decoUnlockGuestLevel;
			this.decoUnlockLevel = decoUnlockLevel;
		}
	}

	/// <summary>
	/// Sorts ascending by unlock floor, then rarity, guest id, the deco's guest level and player
	/// level; each tie falls through to the next key. For example, floor 2 against floor 3 returns
	/// -1, so the floor-2 deco comes first.
	/// </summary>
	private class GuestDecoSortComparer : IComparer<GuestDecoSortInfo>
	{
		public int Compare(GuestDecoSortInfo a, GuestDecoSortInfo b)
		{
			var diff = a.guestUnlockFloor - b.guestUnlockFloor;
			if(diff != 0) return diff;
			
			diff = a.guestRarity - b.guestRarity;
			if(diff != 0) return diff;

			diff = a.guestId.CompareTo(b.guestId);
			if(diff != 0) return diff;

			diff = a.decoUnlockGuestLevel - b.decoUnlockGuestLevel;
			if(diff != 0) return diff;

			diff = a.decoUnlockLevel - b.decoUnlockLevel;
			return diff;
		}
	}

	/// <summary>
	/// Widgets are named prefix, a dash and the list index, for example "deco_inventory-0".
	/// </summary>
	[SerializeField]
	string m_ItemNamePrefix = "deco_inventory";

	[SerializeField]
	DecoInventoryItemWidget m_ItemPrefab;
	[SerializeField]
	GridLayoutGroup m_GridLayout;
	[SerializeField]
	Button[] m_TabButtons;
	[SerializeField]
	DecoInventoryItemTooltip m_DecoTooltip;
	[SerializeField]
	Image m_DragImage;
	[SerializeField]
	RectTransform m_FloorLockGroupTransform;

	/// <summary>
	/// A set bit hides that feature, and a clear bit shows it.
	/// </summary>
	[SerializeField, EnumFlag]
	HideFlags m_HideFlags;

	public enum Category
	{
		Generic,
		Guest,
		Max,
	}

	/// <summary>
	/// The bits combine, so 6 hides both empty and locked items.
	/// </summary>
	[FlagsAttribute]
	public enum HideFlags
	{
		Tabs = 1,
		EmptyItems = 2,
		LockedItems = 4,
		PriceTags = 8,
	}

	Category m_Category;

	DecoInventory m_Inventory;
	ProgressionModel m_Progression;

	List<DecoInventoryItemWidget> m_ItemWidgetList = new List<DecoInventoryItemWidget>();

	List<DecoStaticData> m_AllDecoList = new List<DecoStaticData>();
	List<DecoStaticData> m_FilteredList = new List<DecoStaticData>();

	ScrollRect m_ScrollRect;

	IDecoInventoryController m_DecoInventoryController;
	
	/// <summary>
	/// Combined by AND with the outer controller in canDragFromInventory.
	/// </summary>
	bool m_CanDragFromInventory = true;

	RectTransform m_RectTransform;

	/// <summary>
	/// Casts the transform once and keeps the result.
	/// </summary>
	public RectTransform rectTransform
	{
		get
		{
			if(null == m_RectTransform)
			{
				m_RectTransform = this.transform as RectTransform;
			}
			return m_RectTransform;
		}
	}

	/// <summary>
	/// True only when the outer controller allows dragging (or there is none) and the local flag is
	/// set. The setter changes only the local flag.
	/// </summary>
	public bool canDragFromInventory
	{
		get
		{
			var isDragging = (null != m_DecoInventoryController) ? m_DecoInventoryController.canDragFromInventory : true;
			isDragging &= m_CanDragFromInventory;
			return isDragging;
		}

		set { m_CanDragFromInventory = value; }
	}

	/// <summary>
	/// Without an outer controller the room never counts as full.
	/// </summary>
	public bool isRoomFull
	{
		get 
		{
			if(null == m_DecoInventoryController)
			{
				return false;
			}

			return m_DecoInventoryController.isRoomFull;
		}
	}

	public Image dragImage { get { return m_DragImage; } }

	/// <summary>
	/// Removes the subscription so the inventory does not keep calling into a destroyed panel.
	/// </summary>
	void OnDestroy()
	{
		UnregisterEventHandlers();
	}

	/// <summary>
	/// Hide(true) places the panel below by its own height before anything shows. The handler is
	/// registered before the widgets are built, so later updates reach them.
	/// </summary>
	public void Initialize(DecoInventory inventory, ProgressionModel progression, IDecoInventoryController decoInventoryController)
	{
		m_Inventory = inventory;
		m_Progression = progression;
		m_ScrollRect = GetComponentInChildren<ScrollRect>();
		m_DecoInventoryController = decoInventoryController;

		m_AllDecoList.Clear();
		DecoStaticData.GetAllNonAlloc(m_AllDecoList);

		m_DragImage.gameObject.SetActive(false);

		Hide(true);

		RegisterEventHandlers();

		CreateWidgets();
	}

	/// <summary>
	/// Removing before adding keeps a single subscription even if Initialize runs more than once.
	/// </summary>
	void RegisterEventHandlers()
	{
		if (m_Inventory != null)
		{
			m_Inventory.InventoryUpdated -= HandleInventory_InventoryUpdated;
			m_Inventory.InventoryUpdated += HandleInventory_InventoryUpdated;
		}
	}

	void UnregisterEventHandlers()
	{
		if (m_Inventory != null)
		{
			m_Inventory.InventoryUpdated -= HandleInventory_InventoryUpdated;
		}
	}

	/// <summary>
	/// Kills any running move first, so Show and Hide called mid-tween do not fight.
	/// </summary>
	private void MoveToAnchoredYPosition(float targetY, bool instant)
	{
		DOTween.Kill(this.rectTransform);

		var targetPosition = rectTransform.anchoredPosition;
		targetPosition.y = targetY;
		if(instant)
		{
			rectTransform.anchoredPosition = targetPosition;
		}
		else
		{
			rectTransform.DOAnchorPos(targetPosition, 0.25f);
		}
	}

	public void Show(bool instant = false)
	{
		MoveToAnchoredYPosition(-10f, instant);
	}

	/// <summary>
	/// A panel 300 high moves to y -300.
	/// </summary>
	public void Hide(bool instant = false)
	{
		MoveToAnchoredYPosition(-rectTransform.rect.size.y, instant);
	}

	void RefreshTabs()
	{
		var showTabs = (0 == ((int)HideFlags.Tabs & (int)m_HideFlags));

		var tabButtonCount = m_TabButtons.Length;
		for(int i = 0; i < tabButtonCount; ++i)
		{
			m_TabButtons[i].gameObject.SetActive(showTabs);
		}
	}

	public void SetHideFlags(HideFlags flags)
	{
		m_HideFlags = flags;
		RefreshTabs();
		RefreshWidgets();
	}

	bool HasUnlockedGuestDeco(int typeId)
	{
		if(null == m_Inventory)
		{
			return false;
		}

		var acquired = m_Inventory.HasUnlockedGuestDeco(typeId);
		return acquired;
	}

	int GetGuestUnlockFloorForDecoSet(int setId)
	{
		var guestStaticData = GuestStaticData.GetByDecoSetId(setId);
		if (null == guestStaticData) return int.MaxValue;

		return guestStaticData.unlockFloor;
	}

	bool HasUnlockedGuestFloorForDecoSet(int setId)
	{
		if(null == m_Progression)
		{
			return false;
		}

		int floorIndex = GetGuestUnlockFloorForDecoSet(setId);
		return (floorIndex <= m_Progression.currentHotelLevel);
	}

	GuestDecoSortInfo GetSortInfo(DecoStaticData data)
	{
		var gsd = GuestStaticData.GetByDecoSetId(data.setId);
		return new GuestDecoSortInfo(gsd.unlockFloor, gsd.rarity, gsd.guestId, data.unlockGuestLevel, data.unlockPlayerLevel);
	}

	/// <summary>
	/// The LockedItems flag applies to a widget that is locked or not in the tutorial box; only
	/// unlocked tutorial-box items ignore it. For example, with LockedItems set, an unlocked item
	/// outside the tutorial box is hidden too. A zero count also needs EmptyItems clear. Each
	/// widget is then given the price-tag setting and refreshed.
	/// </summary>
	void RefreshWidgets()
	{
		var showLocked = (0 == ((int)HideFlags.LockedItems & (int)m_HideFlags));
		var showEmpty = (0 == ((int)HideFlags.EmptyItems & (int)m_HideFlags));
		var showCost = (0 == ((int)HideFlags.PriceTags & (int)m_HideFlags));

		var widgetCount = m_ItemWidgetList.Count;
		for(int i = 0; i < widgetCount; ++i)
		{
			var widget = m_ItemWidgetList[i];

			var firstTimeTrough = true;
			if(!widget.IsUnlocked || !widget.staticData.isInTutorialBox)
			{
				firstTimeTrough &= showLocked;
			}

			if(0 == widget.count)
			{
				firstTimeTrough &= showEmpty;
			}

			widget.showPriceTag = showCost;
			widget.gameObject.SetActive(firstTimeTrough);

			widget.Refresh();
		}
	}

	/// <summary>
	/// Needs an inventory, a prefab and a grid; without any of them it logs and keeps the current
	/// widgets. Otherwise it destroys the old widgets, fills m_FilteredList for the current tab,
	/// creates a widget per entry and applies the flags.
	/// </summary>
	void CreateWidgets()
	{
		if(null == m_Inventory)
		{
			Debug.LogWarning("Missing inventory.");
			return;
		}

		if(null == m_ItemPrefab)
		{
			Debug.LogWarning("Missing prefab.");
			return;
		}

		if(null == m_GridLayout)
		{
			Debug.LogWarning("Missing grid container.");
			return;
		}

		ClearWidgets();

		m_FilteredList.Clear();
		m_FloorLockGroupTransform.gameObject.SetActive(false); // default state
		switch(m_Category)
		{
			case Category.Generic:
			{
				// Only shop, non-legacy generic items, ordered by the player level that unlocks
				// them.
				var filteredGenericList = m_AllDecoList
					.Where(x => x.isGenericSet && x.isInShop && !x.isLegacySet)
					.OrderBy(x => x.unlockPlayerLevel);
				m_FilteredList.AddRange(filteredGenericList);
			}
			break;

			case Category.Guest:
			{
				// Below hotel level 2 the guest tab shows the floor-lock overlay and no items.
				// Otherwise acquired decos come first, because ordering the bool key descending
				// puts true first, and each group is sorted with the comparer.
				var orderByFloor = (2 <= m_Progression.currentHotelLevel);
				if(orderByFloor)
				{
					var filteredGuestList = m_AllDecoList
						.Where(x => x.isGuestSet && HasUnlockedGuestFloorForDecoSet(x.setId))
						.GroupBy(x => HasUnlockedGuestDeco(x.typeId))
						.OrderByDescending(g => g.Key)
						.SelectMany(g => g.OrderBy(x => GetSortInfo(x), s_GuestDecoSortComparer));

					m_FilteredList.AddRange(filteredGuestList);
				}
				else
				{
					m_FloorLockGroupTransform.gameObject.SetActive(true);
				}
			}
			break;
		}

		var itemCount = m_FilteredList.Count;
		for (int i = 0; i < itemCount; ++i)
		{
			var data = m_FilteredList[i];

			// SetParent keeps the world scale by default, so the local scale is copied back from
			// the prefab.
			var widget = Instantiate(m_ItemPrefab);
			widget.transform.SetParent(m_GridLayout.transform);
			widget.transform.localScale = m_ItemPrefab.transform.localScale;
			widget.name = m_ItemNamePrefix + "-" + i;

			var itemInfo = m_Inventory.Quantity(data.typeId);

			// Guest decos unlock through the inventory and generic ones by player level. With no
			// progression, a generic deco stays locked.
			var unlocked = false;
			if(data.isGuestSet)
			{
				unlocked = m_Inventory.HasUnlockedGuestDeco(data.typeId);
			}
			else
			if(m_Progression != null)
			{
				unlocked = m_Progression.LevelIsUnlocked(data.unlockPlayerLevel);
			}

			// With 5 owned and 2 placed, the widget shows 3.
			var count = itemInfo.total - itemInfo.used;
			var total = itemInfo.total;

			widget.Initialize(data, count, total, unlocked, m_DragImage, m_DecoTooltip, m_ScrollRect, this);
			// The panel passes itself as controller, so widgets read the combined drag and
			// room-full values.
			widget.OnDragOut += HandleItemWidget_OnDragOut;

			m_ItemWidgetList.Add(widget);
		}

		RefreshWidgets();
	}

	private void HandleItemWidget_OnDragOut(DecoInventoryItemWidget obj)
	{
		OnDragOut(obj);
	}

	public void SetDragImageSprite(Sprite sprite)
	{
		m_DragImage.sprite = sprite;
	}

	/// <summary>
	/// Skips SetActive when the image is already in the requested state.
	/// </summary>
	public void SetDragImageEnabled(bool value)
	{
		if(value == m_DragImage.gameObject.activeSelf)
		{
			return;
		}

		m_DragImage.gameObject.SetActive(value);
	}

	public void SetDragImageScreenPosition(Vector3 screenPoint)
	{
		m_DragImage.transform.position = screenPoint;
	}

	private static readonly GuestDecoSortComparer s_GuestDecoSortComparer = new GuestDecoSortComparer();

	/// <summary>
	/// Returns null when no widget matches, and throws when more than one does.
	/// </summary>
	public DecoInventoryItemWidget FindWidgetWithDecoTypeId(int typeId)
	{
		return m_ItemWidgetList.SingleOrDefault(x => typeId == x.staticData.typeId);
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, while the list is cleared at once.
	/// </summary>
	void ClearWidgets()
	{
		var widgetCount = m_ItemWidgetList.Count;
		for(int i = widgetCount - 1; 0 <= i; --i)
		{
			var widget = m_ItemWidgetList[i];
			Destroy(widget.gameObject);
		}
		m_ItemWidgetList.Clear();
	}

	#region UI Events
	/// <summary>
	/// The index is cast to Category. The chosen tab becomes non-interactable and is moved to the
	/// last sibling, so it draws on top; then the widgets are rebuilt.
	/// </summary>
	public void HandleTabButtonClick(int index)
	{
		m_Category = (Category)index;

		var tabButtonCount = m_TabButtons.Length;
		for(int i = 0; i < tabButtonCount; ++i)
		{
			var isOn = (index == i);
			m_TabButtons[i].interactable = !isOn;
			if(isOn)
			{
				m_TabButtons[i].transform.SetAsLastSibling();
			}
		}

		CreateWidgets();
	}
	#endregion UI Events

	#region Event/Delegate Handlers
	/// <summary>
	/// Updates counts in place. Widgets that compare equal to null are logged and skipped. Locked
	/// widgets are skipped, so their counters keep their creation-time values.
	/// </summary>
	void HandleInventory_InventoryUpdated()
	{
		if (null == m_Inventory)
		{
			Debug.LogWarning("Missing inventory.");
			return;
		}

		var widgetCount = m_ItemWidgetList.Count;
		for (int i = widgetCount - 1; 0 <= i; --i)
		{
			var widget = m_ItemWidgetList[i];
			if (null == widget)
			{
				Debug.LogWarning("Missing widget.");
				continue;
			}

			if(!widget.IsUnlocked)
			{
				continue;
			}

			var itemInfo = m_Inventory.Quantity(widget.staticData.typeId);

			widget.SetCounter(itemInfo.total - itemInfo.used, itemInfo.total, refresh: true);
		}
	}
	#endregion Event/Delegate Handlers
}
