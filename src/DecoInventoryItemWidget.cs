/*
 * Shows one deco item tile in the inventory grid, with its icon, its count or price, and a lock
 * overlay. For each drag it decides whether the gesture scrolls the parent ScrollRect or pulls the
 * item out into the room. Initialize must run first: it stores the static data, the shared drag
 * image, the tooltip, the scroll rect and the controller. Refresh then picks guest or generic
 * styling and sets what is visible. Drags pass through OnBeginDrag, then OnDrag, which dispatches
 * on m_DragState, then OnEndDrag, which sets the state back to Default.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Grand.Tracker;

/// <summary>
/// Each item widget asks this during a drag whether drag-out is allowed, and whether a non-paint
/// item must be refused because the room is full.
/// </summary>
public interface IDecoInventoryController
{
	bool canDragFromInventory { get; }
	bool isRoomFull { get; }
}

/// <summary>
/// Add 'ButtonWidget' to GameObject
/// Add 'TooltipTrigger' to GameObject
/// </summary>
[RequireComponent(typeof(ButtonWidget))]
public class DecoInventoryItemWidget : DecoWidget, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
	/// <summary>
	/// OnDrag switches on this value. Default tests for the start of a drag-out and DraggingIcon
	/// moves the drag image. DraggingInRoom and Invalid ignore further moves until OnEndDrag.
	/// </summary>
	public enum DragState
	{
		Default,
		DraggingIcon,
		DraggingInRoom,
		Max,
		Invalid,
	}

	/// <summary>
	/// Starts as an empty lambda, so it can be raised without a null check.
	/// </summary>
	public event Action<DecoInventoryItemWidget> OnDragOut = (a) => { };

	/// <summary>
	/// Compared with the squared pixel distance since the drag began. With 1, a move shorter than 1
	/// pixel is ignored.
	/// </summary>
	[SerializeField]
	float m_DragDistanceSqrThreshold = 1f;
	/// <summary>
	/// A drag counts as vertical only when the dot product of its direction with up reaches this
	/// value. With 0.25, a delta of (10,2) gives about 0.196 and scrolls instead. Downward drags
	/// give a negative dot, so they always scroll.
	/// </summary>
	[SerializeField]
	float m_DragDotThreshold = 0.25f;
	/// <summary>
	/// A fraction of the screen height. With 0.25 on a 1000-pixel-high screen, the icon drag turns
	/// into an in-room drag once the pointer is above y 250.
	/// </summary>
	[SerializeField]
	float m_DragOutScreenThreshold = 0.25f;

	[SerializeField]
	private Image m_StyleFrameImage;
	[SerializeField]
	private Image m_ItemIcon;
	[SerializeField]
	private TMPro.TMP_Text m_ItemCostText;
	[SerializeField]
	private TMPro.TMP_Text m_ItemQtyText;
	[SerializeField]
	private RectTransform m_CostGroupTransform;
	[SerializeField]
	private RectTransform m_LockGroupTransform;
	[SerializeField]
	private TMPro.TMP_Text m_UnlockLevelText;
	[SerializeField]
	private Image m_GuestImage;
	[SerializeField]
	private Image m_GuestFrameImage;
	[SerializeField]
	private Material m_UnknownMaterial;

	DecoInventoryItemTooltip m_Tooltip;

	ScrollRect m_ScrollRect;

	Vector2 m_DragStartPosition;
	Image m_DragImage;
	DecoInventoryItemWidget.DragState m_DragState;

	IDecoInventoryController m_InventoryController;
	ButtonWidget m_Button;

	public Sprite iconSprite { get { return m_ItemIcon.sprite; } }

	public int count { get; private set; }
	public int total { get; private set; }
	public bool showPriceTag { get; set; }

	/// <summary>
	/// SetCounter runs with refresh off, so Initialize does not run Refresh; the owning menu
	/// refreshes widgets after creating them.
	/// </summary>
	public void Initialize(DecoStaticData staticData, int count, int total, bool unlocked, Image dragImage, DecoInventoryItemTooltip tooltip, ScrollRect parentScrollRect, IDecoInventoryController inventoryController)
	{
		this.staticData = staticData;
		m_InventoryController = inventoryController;
		m_Button = GetComponent<ButtonWidget>();

		var iconResource = staticData.iconName;
		var iconSprite = Resources.Load<Sprite>(iconResource);
		m_ItemIcon.sprite = iconSprite;

		SetCounter(count, total, refresh:false);

		m_DragImage = dragImage;
		m_ScrollRect = parentScrollRect;

		SetTooltip(tooltip);

		state = unlocked ? State.Unlocked : State.Locked;
	}
	/// <summary>
	/// Links the tooltip to an optional TooltipTrigger on the same object. Without a trigger, the
	/// tooltip is still kept so drags can stop its hold.
	/// </summary>
	void SetTooltip(DecoInventoryItemTooltip tooltip)
	{
		m_Tooltip = tooltip;
		var trigger = GetComponent<TooltipTrigger>();
		if(null == trigger)
		{
			return;
		}

		trigger.productInfoPopupManager = tooltip;
	}

	/// <summary>
	/// count is what can still be placed and total is what is owned. Pass refresh false to store
	/// the values without touching the visuals.
	/// </summary>
	public void SetCounter(int count, int total, bool refresh = true)
	{
		this.count = count;
		this.total = total;

		if(refresh)
		{
			Refresh();
		}
	}

	/// <summary>
	/// A locked item hides both the cost and the quantity and switches the icon to the unknown
	/// material. An unlocked item shows its soft cost only when count is 0 and price tags are on;
	/// otherwise it shows the quantity. For example, with count 0 and price tags on, the tile shows
	/// the cost and the button stays clickable.
	/// </summary>
	public override void Refresh()
	{
		if(staticData.isGuestSet)
		{
			RefreshForGuestDeco();
		}
		else
		{
			RefreshForGenericDeco();
		}

		m_LockGroupTransform.gameObject.SetActive(!this.IsUnlocked);

		if(this.IsUnlocked)
		{
			var zeroQuantity = (0 == count);
			var showCost = zeroQuantity && this.showPriceTag;
			if(showCost)
			{
				m_CostGroupTransform.gameObject.SetActive(true);
				m_ItemQtyText.gameObject.SetActive(false);

				m_ItemCostText.text = staticData.softCost.ToString();
			}
			else
			{
				m_CostGroupTransform.gameObject.SetActive(false);
				m_ItemQtyText.gameObject.SetActive(true);

				m_ItemQtyText.text = count.ToString();
			}

			// With price tags hidden, a zero count disables the button. With price tags shown, the
			// button is always interactable.
			if(false == this.showPriceTag)
			{
				if(m_Button)
				{
					m_Button.interactable = !zeroQuantity;
				}
			}
			else
			{
				if(m_Button)
				{
					m_Button.interactable = true;
				}
			}
		}
		else
		{
			m_CostGroupTransform.gameObject.SetActive(false);
			m_ItemQtyText.gameObject.SetActive(false);
			m_ItemIcon.material = m_UnknownMaterial;
		}
	}
	/// <summary>
	/// The frame takes the style category colour only once ProgressionModel reports styles
	/// unlocked. While locked, the tile shows the guest portrait and a frame chosen by rarity;
	/// GuestStaticData.Empty stands in when no guest matches the set.
	/// </summary>
	void RefreshForGuestDeco()
	{
		m_UnlockLevelText.text = string.Empty;

		var styleDef = DecoStaticData.GetStyleDefinition(staticData.styleCategoryId);
		
		var frameColor = ColorExtensions.FromHex("fef3d2");
		m_StyleFrameImage.color = frameColor;
		var mask = frameColor;
		if(ProgressionModel.Instance.IsStylesUnlocked())
		{
			mask = styleDef.color;	
		}
		m_StyleFrameImage.color = mask;

		if(!IsUnlocked)
		{
			m_GuestImage.gameObject.SetActive(true);
			m_GuestFrameImage.gameObject.SetActive(true);

			var guestStaticData = GuestStaticData.GetByDecoSetId(staticData.setId) ?? GuestStaticData.Empty;
			m_GuestImage.sprite = Resources.Load<Sprite>(guestStaticData.iconName);

			var rarityType = (GuestStaticData.RarityType)guestStaticData.rarity;
			var framePath = GuestStaticData.GetFrameImageNameByRarityType(rarityType);
			var frameSprite = Resources.Load<Sprite>(framePath);
			m_GuestFrameImage.sprite = frameSprite;
		}
	}
	/// <summary>
	/// Generic items show their unlock level and the default frame tint. The guest images are
	/// hidden only while the item is locked.
	/// </summary>
	void RefreshForGenericDeco()
	{
		m_UnlockLevelText.text = string.Format("Level {0}", staticData.unlockPlayerLevel);

		var mask = ColorExtensions.FromHex("fef3d2");
		m_StyleFrameImage.color = mask;

		if(!IsUnlocked)
		{
			m_GuestImage.gameObject.SetActive(false);
			m_GuestFrameImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Any running tween on the icon is completed first, so the scale read next is the resting
	/// scale and not a mid-punch value. The icon then grows from zero with an elastic ease, skipped
	/// ahead to 0.05 s.
	/// </summary>
	public void TweenPunch()
	{
		DG.Tweening.DOTween.Complete(m_ItemIcon.transform);
		var originalScale = m_ItemIcon.transform.localScale;
		m_ItemIcon.transform.localScale = Vector3.zero;
		m_ItemIcon.transform.DOScale(originalScale, 0.5f).SetEase(Ease.OutElastic, 1f).Goto(0.05f, true);
	}

	#region UI Events
	/// <summary>
	/// The start position is the origin for the deltas in TryBeginDragOut and DragIcon. The
	/// begin-drag is forwarded so the ScrollRect can carry on if the drag turns out horizontal.
	/// </summary>
	public void OnBeginDrag(PointerEventData evt)
	{
		m_DragStartPosition = evt.position;

		// Stop scroll movement
		if(m_ScrollRect)
		{
			m_ScrollRect.StopMovement();

			// Allow the scroll parent to begin drag
			m_ScrollRect.OnBeginDrag(evt);

			GameTrackerHelper.BeginDecoScroll(m_ScrollRect.normalizedPosition.x);
		}
	}

	/// <summary>
	/// Runs on each move while Default. Steps in order: drop the tooltip hold on a wide horizontal
	/// move, ignore tiny moves, scroll on near-horizontal moves, then check the controller,
	/// unlocked state and count. Then it ends the scroll, checks for a full room, and starts a
	/// paint drag or an icon drag.
	/// </summary>
	void TryBeginDragOut(PointerEventData evt)
	{
		// Get drag distance
		var eventDelta = evt.position - m_DragStartPosition;

		if(m_Tooltip)
		{
			var threshold = m_Tooltip.dragHideDistanceThreshold * Lean.LeanTouch.ScalingFactor;
			if(threshold < Mathf.Abs(eventDelta.x))
			{
				m_Tooltip.StopHold();
			}
		}

		// Check drag threshold
		if(m_DragDistanceSqrThreshold > eventDelta.sqrMagnitude)
		{
			return;
		}

		var dragFlatDirection = eventDelta.normalized;
		
		// Drag is _almost_ horizontal; pan scroll rect instead
		var dot = Vector2.Dot(dragFlatDirection, Vector2.up);
		if(dot < m_DragDotThreshold)
		{
			if(m_ScrollRect)
			{
				m_ScrollRect.OnDrag(evt);
				GameTrackerHelper.DragDecoScroll(m_ScrollRect.normalizedPosition.x);
			}
			return;
		}

		// Drag is vertical; drag out deco
		if(null == m_InventoryController)
		{
			return;
		}

		if(!m_InventoryController.canDragFromInventory)
		{
			return;
		}

		if(!IsUnlocked)
		{
			return;
		}

		// An empty item can be dragged out only while price tags are shown.
		if(0 >= count && !this.showPriceTag)
		{
			return;
		}

		// End scroll early
		if (m_ScrollRect)
		{
			m_ScrollRect.StopMovement();
			m_ScrollRect.OnEndDrag(evt);
		}

		var alloc = DecoStaticData.Get(staticData.typeId);
		if (null == alloc)
		{
			return;
		}

		var placeCategory = (DecoStaticData.PlaceCategory)alloc.placeCategoryId;
		var isPaintType = (DecoStaticData.PlaceCategory.Paint == placeCategory);
		var isRoomFull = m_InventoryController.isRoomFull;
		// Invalid makes OnDrag ignore further moves, so the room-full text and the FailCap
		// tracking happen once per gesture.
		if(!isPaintType && isRoomFull)
		{
			m_DragState = DragState.Invalid;

			var tooltipText = TextManager.Instance.GetText("floating_text-room_full");
			FloatingFeedbackTextManager.Instance.ShowText(tooltipText, 100f, 2f);

			var deco_info = GameTrackerHelper.GetDecoTrackerInfo(staticData, DecoTrackerPlaceResult.FailCap);
			GameTracker.TrackDecoPosition(deco_info.playerLevel, deco_info.decoId, deco_info.result, deco_info.placement, deco_info.sc, deco_info.hc, deco_info.rotation);
			return;
		}

		// Paint goes straight to DraggingInRoom with no icon. Other types show the shared drag
		// image at the pointer and enter DraggingIcon.
		if(isPaintType)
		{
			m_DragState = DragState.DraggingInRoom;

			if(m_Tooltip)
			{
				m_Tooltip.StopHold();
			}

			OnDragOut(this);
		}
		else if(m_DragImage)
		{
			m_DragImage.sprite = m_ItemIcon.sprite;
			m_DragImage.transform.position = evt.position;

			m_DragImage.gameObject.SetActive(true);

			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.ITEM_DRAG_START);

			m_DragState = DragState.DraggingIcon;
		}
	}

	/// <summary>
	/// Runs on moves while DraggingIcon. It drops the tooltip hold on a tall vertical move, keeps
	/// the image under the pointer, and hands over to the room past the screen threshold.
	/// </summary>
	void DragIcon(PointerEventData evt)
	{
		// Move drag image with the event
		var eventDelta = evt.position - m_DragStartPosition;

		if(m_Tooltip)
		{
			var threshold = m_Tooltip.dragHideDistanceThreshold * Lean.LeanTouch.ScalingFactor;
			if(threshold < Mathf.Abs(eventDelta.y))
			{
				m_Tooltip.StopHold();
			}
		}

		if(m_DragImage)
		{
			m_DragImage.transform.position = evt.position;
		}

		var isOutsideScreen = m_DragOutScreenThreshold < (evt.position.y / Screen.height);
		if(isOutsideScreen)
		{
			if(m_DragImage)
			{
				m_DragImage.gameObject.SetActive(false);
			}
			m_DragState = DragState.DraggingInRoom;

			OnDragOut(this);
		}
	}

	public void OnDrag(PointerEventData evt)
	{
		switch(m_DragState)
		{
			case DragState.Default:
				TryBeginDragOut(evt);
				break;
			case DragState.DraggingIcon:
				DragIcon(evt);
				break;
			case DragState.DraggingInRoom:
			default:
				break;
		}
	}

	/// <summary>
	/// Runs at the end of every gesture, whatever the state. The scroll is tracked only when
	/// EndDecoScroll reports that a scroll happened.
	/// </summary>
	public void OnEndDrag(PointerEventData evt)
	{
		m_DragState = DragState.Default;

		if(m_DragImage)
		{
			m_DragImage.gameObject.SetActive(false);
		}

		if (m_ScrollRect)
		{
			m_ScrollRect.OnEndDrag(evt);

			var info = GameTrackerHelper.EndDecoScroll(m_ScrollRect.normalizedPosition.x);
			if(info.didScroll)
			{
				var cta = 0; // introducing a constant now to gain flexibility later.
				GameTracker.TrackDecoScroll(ProgressionModel.Instance.currentLevel, staticData.typeId, cta);
			}
		}
	}

	/// <summary>
	/// Stops scroll inertia the moment a tile is pressed.
	/// </summary>
	public void OnPointerDown(PointerEventData evt)
	{
		// Stop scroll movement
		if(m_ScrollRect)
		{
			m_ScrollRect.StopMovement();
		}
	}
	#endregion
}
