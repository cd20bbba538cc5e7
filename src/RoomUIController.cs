/*
 * Runs the HUD shown inside a room. Initialize must come first: it stores the room controller,
 * subscribes to the room mesh's animation events, sets up the info widget and the deco inventory
 * menu, and records the three serialized widgets in a type-keyed lookup. Placement, hold-progress
 * and wallpaper widgets are loaded from Resources by type name on first use and cached in that
 * same lookup. The Animator's enabled flag marks a show or hide in progress. Show turns it on,
 * HandleAnimatorCompleted turns it off, and closing and upgrading are refused while it is on.
 * Upgrade effect events from the room hide the HUD and show it again afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Grand;

[RequireComponent(typeof(Animator))]
public class RoomUIController : MonoBehaviour
{
	[SerializeField]
	private Canvas m_Canvas = null;

	[SerializeField]
	private Button m_CloseButton = null;

	[SerializeField]
	private DecoInventoryCounterWidget m_DecoCounterWidget = null;

	[SerializeField]
	private GuestRoomInfoWidget m_RoomInfoWidget = null;

	[SerializeField]
	private DecoInventoryMenuWidget m_DecoInventoryMenu = null;

	private IRoomController m_RoomController = null;
	private Animator m_Animator = null;

	private DecoPlacementWidget m_DecoPlacementWidget = null;
	private DecoHoldProgressBar m_DecoHoldProgressBar = null;
	private DecoWallpaperPlacementWidget m_WallpaperPlacementWidget = null;

	/// <summary>
	/// Maps a widget type to its single instance. SetWidgetEnabled and GetOrCreateWidget both go
	/// through it, so each type has at most one entry.
	/// </summary>
	private Dictionary<System.Type, Component> m_WidgetLookup = new Dictionary<System.Type, Component>();

	public event Action OnClose = () => { };

	//--------------------------------------------------------------------------

	public Canvas canvas { get { return m_Canvas; } }
	public GuestRoomInfoWidget guestRoomInfoWidget { get { return m_RoomInfoWidget; } }
	public DecoInventoryMenuWidget decoInventoryMenu { get { return m_DecoInventoryMenu; } }

	public Animator animator
	{
		get
		{
			// Fetched on first use, so Show or CanClose also work if called before Initialize.
			return m_Animator ?? (m_Animator = GetComponent<Animator>());
		}
	}

	//--------------------------------------------------------------------------

	private void OnDestroy()
	{
		UnregisterEventHandlers();
	}

	//--------------------------------------------------------------------------

	private void UnregisterEventHandlers()
    {
		if(null == m_RoomController)
        {
			return;
        }
	
		// Looks up the same RoomMeshController that RegisterEventHandlers used, so the handler is
		// removed from the object it was added to.
		var enterHandler = m_RoomController.roomTransform.GetComponent<RoomMeshController>();
		if (null == enterHandler)
		{
			return;
		}

		enterHandler.OnAnimationEvent -= HandleRoomController_OnRoomEvent;

    }

    private void RegisterEventHandlers()
    {
		if(null == m_RoomController)
		{
			return;
		}

		var roomMeshController = m_RoomController.roomTransform.GetComponent<RoomMeshController>();
		if(null == roomMeshController)
		{
			return;
		}

		// Removing before adding keeps repeated registration from subscribing the handler twice.
		roomMeshController.OnAnimationEvent -= HandleRoomController_OnRoomEvent;
		roomMeshController.OnAnimationEvent += HandleRoomController_OnRoomEvent;
    }

	//--------------------------------------------------------------------------

	public void Initialize(IRoomController roomController, IDecoInventoryController decoInventoryController)
	{
		m_RoomController = roomController;
		RegisterEventHandlers();

        m_RoomInfoWidget.gameObject.SetActive(true);
		m_RoomInfoWidget.Initialize(roomController, TelegramController.Instance);
		m_RoomInfoWidget.OnClickAcceptGuest -= HandleRoomInfoWidget_OnClickAcceptGuest;
		m_RoomInfoWidget.OnClickAcceptGuest += HandleRoomInfoWidget_OnClickAcceptGuest;

		m_DecoInventoryMenu.Initialize(DecoInventory.Instance, ProgressionModel.Instance, decoInventoryController);
		animator.enabled = true;

		bool candidate = ProgressionModel.Instance.IsAfterTutorialEndLevel();
		m_RoomInfoWidget.SetExpand(candidate);

		// Dictionary.Add throws on a key that is already present, so Initialize can run only once
		// per instance.
		m_WidgetLookup.Add(typeof(DecoInventoryCounterWidget), m_DecoCounterWidget);
		m_WidgetLookup.Add(typeof(GuestRoomInfoWidget), m_RoomInfoWidget);
		m_WidgetLookup.Add(typeof(DecoInventoryMenuWidget), m_DecoInventoryMenu);

		RefreshUpgradeButton();
	}

	//--------------------------------------------------------------------------

	private void HandleRoomInfoWidget_OnClickAcceptGuest()
	{
		// Checks run in order: UI idle and close allowed, then at least one telegram, room
		// components present, and the room touch manager agreeing to leave. Only then is the
		// telegram popup prefab handed to TelegramController.
		if(!CanClose())
		{
			return;
		}

		if(0 == TelegramController.Instance.telegrams.Count)
		{
			string msg = TextManager.Instance.GetText("floating_text-no-telegrams");
			FloatingFeedbackTextManager.Instance.ShowText(msg, 100f, 2f);
			return;
		}

		if(null == m_RoomController)
		{
			Debug.LogWarning("Missing room controller.");
			return;
		}

		var roomTouchManager = m_RoomController.roomTransform.GetComponent<RoomDecoTouchManager>();
		if(null == roomTouchManager)
		{
			Debug.LogWarning("Missing room touch manager.");
			return;
		}

		// check if room is in ready state to exit room
		if(!roomTouchManager.HandleExitRoom())
		{
			return;
		}

		var prefab = Resources.Load<GameObject>("TelegramPopup");
		if(null == prefab)
		{
			Debug.LogWarning("Missing prefab.");
			return;
		}

		TelegramController.Instance.HandleClick(prefab);
	}

	//--------------------------------------------------------------------------

	private void HandleRoomController_OnRoomEvent(RoomMeshController.AnimationEventType eventType)
	{
		switch (eventType)
		{
			// The HUD hides while the upgrade effect plays. When the effect ends, the HUD shows
			// again and the upgrade button is rechecked, since the room's level may have changed.
			case RoomMeshController.AnimationEventType.UpgradeFXStarted:
				Show(false);
				break;
			case RoomMeshController.AnimationEventType.UpgradeFXEnded:
				Show(true);
				RefreshUpgradeButton();
				break;
		}
	}

	//--------------------------------------------------------------------------

	private void RefreshUpgradeButton()
	{
		// Only a button that is already enabled is updated, so this call can turn it off but never
		// back on.
		if(null == m_DecoCounterWidget)
		{
			return;
		}

		if(!m_DecoCounterWidget.IsUpgradeButtonEnabled())
		{
			return;
		}

		m_DecoCounterWidget.SetUpgradeEnabled(m_RoomController.CanUpgrade());
	}

	//--------------------------------------------------------------------------

	public void ClickCloseButton()
    {
		OnClose();
	}

	//--------------------------------------------------------------------------

	private bool IsCloseButtonEnabled()
    {
		return m_CloseButton && m_CloseButton.gameObject.activeSelf;
    }

	public bool CanClose()
    {
		// Closing needs the close button's own object to be active and the Animator to be off,
		// meaning no show or hide transition is running.
		return IsCloseButtonEnabled() && !animator.enabled ? true : false;
    }

	//--------------------------------------------------------------------------

	public void HandleAnimatorCompleted()
    {
		// Turns the Animator off only when the current state on layer 0 plays at positive speed. A
		// state at zero or negative speed leaves it on, which keeps CanClose false.
		bool candidate = 0 < animator.GetCurrentAnimatorStateInfo(0).speed;

		if (candidate)
		{
			animator.enabled = false;
		}
	}

	//--------------------------------------------------------------------------

	public void Show(bool value)
	{
		// The Animator is turned on before the trigger fires so the transition can play;
		// HandleAnimatorCompleted turns it off again.
		animator.enabled = true;

		if (value)
		{
			animator.SetTrigger("show");
		}
		else
		{
			animator.SetTrigger("hide");
		}
	}

	//--------------------------------------------------------------------------

	public void SetWidgetEnabled<T>(bool value) where T : Component
	{
		// Only types in the lookup can be toggled: the three added by Initialize and any already
		// created by GetOrCreateWidget. Other types are ignored without a message.
		Type widgetType = typeof(T);
		Component widget = null;

		if(!m_WidgetLookup.TryGetValue(widgetType, out widget))
		{
			return;
		}

		widget.gameObject.SetActive(value);
	}

	//--------------------------------------------------------------------------

	public void RefreshGuestInfo()
    {
        // An inactive info widget is left as it is.
        if(!m_RoomInfoWidget.gameObject.activeSelf)
        {
            return;
        }

        m_RoomInfoWidget.Refresh();
    }

	//--------------------------------------------------------------------------

	public void RefreshDecoCounter()
	{
		if (null == m_RoomController)
		{
			return;
		}

		int decoCount = m_RoomController.GetDecoCount();
		int decoMax = m_RoomController.GetRoomMaxDecoCount();
		SetDecoCounter(decoCount, decoMax);
        RefreshGuestInfo();
	}

	//--------------------------------------------------------------------------

	public void SetDecoCounter(int count, int max)
    {
		// The counter text is updated even without a room controller, but the hint animation is
		// decided only when one exists.
		m_DecoCounterWidget.SetCounter(count, max);

		if(null == m_RoomController)
		{
			return;
		}

		// play upgrade hint fx when the room is full and can be upgraded
		bool candidate = max <= count && m_RoomController.CanUpgrade();

		if(candidate)
		{
			m_DecoCounterWidget.PlayUpgradeHintAnimation();
		}
		else
		{
			m_DecoCounterWidget.StopUpgradeHintAnimation();
		}
	}

	//--------------------------------------------------------------------------

	public void HandleUpgradeClick()
	{
		if(null == m_RoomController)
		{
			Debug.LogWarning("Missing room manager/controller.");
			return;
		}

		// An upgrade is ignored while a show or hide transition is running.
		if(animator.enabled)
		{
			return;
		}

		var roomTouchManager = m_RoomController.roomTransform.GetComponent<RoomTouchManager>();

		if(null == roomTouchManager)
        {
			Debug.LogWarning("Missing room touch manager.");
			return;
        }

		// check if room is in ready state to upgrade
		if(roomTouchManager.touchMode == RoomTouchManager.TouchMode.DecoPlacement )
		{
			if(roomTouchManager.touchState == RoomTouchManager.TouchState.Painting)
			{
				string msg = TextManager.Instance.GetText("floating_text-painting_not_confirmed");
				FloatingFeedbackTextManager.Instance.ShowText(msg, 100f, 2f);
			}
			else
			{
				string msg = TextManager.Instance.GetText("floating_text-place_deco_before_upgrade");
				FloatingFeedbackTextManager.Instance.ShowText(msg, 100f, 2f);
			}

			return;
		}

		if (!m_RoomController.CanUpgrade())
		{
			string msg = TextManager.Instance.GetText("floating_text-room_max_level");
			FloatingFeedbackTextManager.Instance.ShowText(msg, 100f, 2f);
			return;
		}

		// The popup prefab is loaded from Resources under its own type name.
		var prefab = Resources.Load<UpgradeGuestRoomPopup>(typeof(UpgradeGuestRoomPopup).Name);

		if(null == prefab)
		{
			Debug.LogWarning("Missing prefab.");
			return;
		}

		GameObject popupInstance = PopUpController.Instance.ShowPopup(prefab.gameObject, true, false, true, true);

		if(null == popupInstance)
		{
			Debug.LogWarning("Should never happen.");
			return;
		}

		var upgradePopup = popupInstance.GetComponent<UpgradeGuestRoomPopup>();
		upgradePopup.Initialize(m_RoomController);
	}
	//--------------------------------------------------------------------------

	public void SpawnDecoDropRewardFX(DecoStaticData decoStaticData, Vector3 screenPosition, RoomScoreInfo scoreInfo)
	{
		if(null == m_RoomInfoWidget)
		{
			return;
		}

		if (!Grand.Util.Assert.IsNotNull(decoStaticData, "Missing static data."))
		{
			return;
		}

		// The info widget is given the new score as a 0.5 s lerp target before the points fly. The
		// fly animation calls AnimateBounce on arrival and HandleDropCollectPointsCompleted at the
		// end.
		m_RoomInfoWidget.SetLerpTarget(scoreInfo, 0.5f);
		DecoStaticData.StyleCategory styleCategory = decoStaticData.GetStyleCategory();
		DecoStaticData.StyleDefinition styleDefinition = DecoStaticData.GetStyleDefinition(styleCategory);
		// The points are tinted with the color of the deco's style category, and their count comes
		// from decoStarRating.
		Color pointColor = styleDefinition.color;
		Sprite pointSprite = Resources.Load<Sprite>("icon-rating_star_small-02");
		RewardCollectionEffect.Instance.AnimateCollectingDecoPoints(decoStaticData.decoStarRating, pointSprite, pointColor, screenPosition, m_RoomInfoWidget.bouncingTransform, m_RoomInfoWidget.AnimateBounce, HandleDropCollectPointsCompleted);
	}

	//--------------------------------------------------------------------------

	public void AnimateDecoReturnToInventory(DecoStaticData decoStaticData, Vector3 screenPosition, Action completeCallback)
    {
		// If the deco type has no inventory widget, the method returns early and completeCallback
		// is never called.
		DecoInventoryItemWidget targetWidget = decoInventoryMenu.FindWidgetWithDecoTypeId(decoStaticData.typeId);

		if(null == targetWidget)
        {
			Debug.LogWarning("Missing widget for deco type id = " + decoStaticData.typeId);
			return;
        }

		// The amount passed to the callback is ignored. When the icon arrives, the widget gets its
		// punch and the caller's callback runs.
		RewardCollectionEffect.Instance.AnimateDecoReturnToInventory(targetWidget.iconSprite, 1.5f, screenPosition, targetWidget.transform, (amount) =>
		{
			HandleBumpInventoryWidget(targetWidget, completeCallback);
		});
	}

	//--------------------------------------------------------------------------

	private void HandleBumpInventoryWidget(DecoInventoryItemWidget widget, Action callback)
	{
		if(widget)
		{
			widget.TweenPunch();
		}

		callback?.Invoke();
	}

	//--------------------------------------------------------------------------

	private void HandleDropCollectPointsCompleted()
    {
		if(null == m_RoomInfoWidget)
        {
			return;
        }

		// Once the points land, the score is read fresh from the room controller and shown, and
		// the stats effect is cleared.
		m_RoomInfoWidget.SetStarRating(m_RoomController.GetScoreInfo(false));
		m_RoomInfoWidget.ClearRoomStatsFX();
    }

	//--------------------------------------------------------------------------

	private void DestroyDecoPlacementWidget()
    {
		if(null == m_DecoPlacementWidget)
        {
			return;
        }

		GameObject.Destroy(m_DecoPlacementWidget.gameObject);
		// The field is cleared so later Hide calls return early.
		m_DecoPlacementWidget = null;
    }

	//--------------------------------------------------------------------------

	private T GetOrCreateWidget<T>(Canvas canvas) where T : Component
	{
		if(null == canvas)
		{
			Debug.LogWarning("Missing canvas. Failed to create widget of type = " + typeof(T).Name);
			return null;
		}

		Component widget = null;
		Type widgetType = typeof(T);

		if (m_WidgetLookup.TryGetValue(widgetType, out widget))
		{
			return widget as T;
		}

		var prefab = Resources.Load<T>(widgetType.Name);
		
		if(null == prefab )
		{
			return null;
		}

		// The instance is cached before layout, so later calls return it without loading again.
		T instance = GameObject.Instantiate(prefab);
		m_WidgetLookup.Add(typeof(T), instance);

		RectTransform instanceRectTransform = instance.transform as RectTransform;
		RectTransform prefabRectTransform = prefab.transform as RectTransform;
		// Parenting with worldPositionStays false and then copying the prefab's anchored position,
		// scale and size keeps its authored layout under the canvas. Both the prefab and the
		// instance must have a RectTransform.
		instanceRectTransform.SetParent(m_Canvas.transform, false);
		instanceRectTransform.anchoredPosition = prefabRectTransform.anchoredPosition;
		instanceRectTransform.localScale = prefabRectTransform.localScale;
		instanceRectTransform.sizeDelta = prefabRectTransform.sizeDelta;

		return instance;
	}

	//--------------------------------------------------------------------------

	public void HideDecoPlacementWidget()
    {
		if(null == m_DecoPlacementWidget)
        {
			return;
        }

		// Callbacks are cleared before deactivating so a hidden widget cannot call back into an
		// old deco controller. The instance stays cached for the next Show.
		m_DecoPlacementWidget.ClearAllCallbacks();
		m_DecoPlacementWidget.gameObject.SetActive(false);
	}

	//--------------------------------------------------------------------------

	public DecoPlacementWidget ShowDecoPlacementWidget(IDecoController decoController, bool purchase, bool canPlace, bool fromInventory)
    {
		m_DecoPlacementWidget = GetOrCreateWidget<DecoPlacementWidget>(m_Canvas);

		if(null == m_DecoPlacementWidget)
        {
			return null;
        }

		// The same cached widget is initialized again on every show with the current deco, room
		// and purchase flags.
		m_DecoPlacementWidget.Initialize(decoController, m_RoomController, purchase, canPlace, fromInventory);
		m_DecoPlacementWidget.gameObject.SetActive(true);

		return m_DecoPlacementWidget;
    }

	//--------------------------------------------------------------------------

	public DecoHoldProgressBar ShowDecoHoldProgress(IDecoController decoController)
    {
		if(null == m_RoomController)
        {
			return null;
        }

		m_DecoHoldProgressBar = GetOrCreateWidget<DecoHoldProgressBar>(m_Canvas);

		if(null == m_DecoHoldProgressBar)
        {
			return null;
        }

		// The hold bar is placed at the deco's pivot, converted from world space to screen space
		// with the room camera.
		Vector3 pivotScreenPosition = m_RoomController.roomCamera.WorldToScreenPoint(decoController.GetPivotWorldPosition());

		m_DecoHoldProgressBar.Show(decoController, pivotScreenPosition);

	    return m_DecoHoldProgressBar;
    }

	//--------------------------------------------------------------------------

	public void HideDecoHoldProgress()
    {
		if(null == m_DecoHoldProgressBar)
        {
			return;
        }

		m_DecoHoldProgressBar.Hide();
    }

	//--------------------------------------------------------------------------

	public DecoWallpaperPlacementWidget ShowWallpaperPlacementWidget(DecoStaticData decoStaticData, bool purchase)
    {
		m_WallpaperPlacementWidget = GetOrCreateWidget<DecoWallpaperPlacementWidget>(m_Canvas);

		if(null == m_WallpaperPlacementWidget)
        {
			return null;
        }

		// The wallpaper widget handles its own visibility through Show, unlike the placement
		// widget, which is activated here.
		m_WallpaperPlacementWidget.Show(decoStaticData, m_RoomController, purchase);

		return m_WallpaperPlacementWidget;
    }

	//--------------------------------------------------------------------------

	public void HideWallpaperPlacementWidget()
    {
		if(null == m_WallpaperPlacementWidget)
        {
			return;
        }

		m_WallpaperPlacementWidget.Hide();
	}

	//--------------------------------------------------------------------------
}
