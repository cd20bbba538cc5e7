/*
 * Handles taps on the hotel expansion icon and the upgrade that follows. The real tap shows
 * HotelExpansionPopup, filled with the next floor's cost, level and rating requirements and its
 * guests, and subscribes once to the parent HotelManager's OnUpgraded. That event creates the new
 * floor's guests, saves, pans the camera and hides the HUD, then waits for
 * OnUpgradeAnimationCompleted to show the guests-unlocked popup. Each handler looks up
 * HotelManager among its parents and returns quietly when none is found.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class TapExpandHotelHandler : MonoBehaviour
{
    #region Inspector fields
    /// <summary>
    /// Used only as the camera pan target after a gacha confirm; when unset, that handler stops
    /// right after dismissing the current popup.
    /// </summary>
    [SerializeField] private WishingWellController m_WishingWellController;
    #endregion

    #region Non-Serialized Fields
    /// <summary>
    /// Scratch guest list reused by every handler and passed to the popups and the gacha window as
    /// the same instance.
    /// </summary>
    private List<GuestStaticData> m_GuestList = new List<GuestStaticData>();
    #endregion
	
	#region Serialized Private Fields
	#endregion
	
	#region Cache Fields

    #endregion
	
	#region Public Methods
	/// <summary>
	/// Acts only while the hotel level is 0 or lower, and fires the tutorial event and funnel
	/// tracking only when Upgrade reports success; this path does not subscribe to OnUpgraded.
	/// </summary>
	public void HandleExpandIcon_UpgradeFirstFloor()
	{
        UnityEngine.Debug.Log( "FIRST FLOOR UPGRADED." );
        int currentHotelLevel = ProgressionModel.Instance.currentHotelLevel;

        if( 0 < currentHotelLevel )
        {
            return;
        }

        HotelManager hotelManager = GetComponentInParent<HotelManager>();
        if( null == hotelManager )
        {
            return;
        }
        bool upgradeSuccessful = ( hotelManager.Upgrade() );
        if( !upgradeSuccessful )
        {
            return;
        }
        TutorialEventHandler.Dispatch( TutorialEventHandler.TutorialEvent.UPGRADED_HOTEL_FIRSTFLOOR );
        GameTracker.TrackFunnel( "BuildFloor1", 1, "Taps on build floor 1" );
	}

    public void HandleExpandIcon_OnTappedFake(GameObject obj)
    {
        HotelManager hotelManager = GetComponentInParent<HotelManager>();
        if( null == hotelManager )
        {
            return;
        }

        // Loads a separately named prefab, and the guest list is cleared instead of filled, so
        // this popup gets no guests and no upgrade listener is added.
        HotelExpansionPopup resource = Resources.Load<HotelExpansionPopup>( "HotelExpansionPopupFake" );
        if( null == resource )
        {
            return;
        }
        HotelExpansionPopup newResource = PopUpController.Instance.ShowPopup<HotelExpansionPopup>( 
            resource.gameObject, true, false, true 
        );

        if( null == newResource )
        {
            return;
        }

        m_GuestList.Clear();
        int currentLevel = ProgressionModel.Instance.currentLevel;
        int currentFloor = ProgressionModel.Instance.currentHotelLevel;
        int coinCost;
        int requiredLevel;
        int requiredRating = 100;
        ProgressionModel.Instance.GetNextFloorUnlockCostAndLevel(
            out coinCost,
            out requiredLevel,
            out requiredRating
        );

        newResource.Initialize(
            currentFloor + 1, 
            coinCost, 
            currentLevel, 
            requiredLevel, 
            hotelManager.GetCurrentTotalStarRating(),
            requiredRating,
            m_GuestList, 
            hotelManager
        );

        PopUpController.Instance.SetCloseButtonOverride(
            newResource.closeButton.gameObject 
        );

        // Closing dismisses the popup through PopUpController; the lambda is attached to the
        // freshly shown popup on each tap.
        newResource.OnClose += () =>
        {
            PopUpController.Instance.DismissPopup();
        };



    }

	public void HandleExpandIcon_OnTapped(GameObject obj)
    {
        HotelManager hotelManager = GetComponentInParent<HotelManager>();
        if( null == hotelManager )
        {
            return;
        }
         
        // The prefab is looked up in Resources by the popup's type name.
        HotelExpansionPopup resource = Resources.Load<HotelExpansionPopup>( typeof(HotelExpansionPopup).Name );
        if( null == resource )
        {
            return;
        }
        GameObject newPopUp = PopUpController.Instance.ShowPopup( 
            resource.gameObject, true, false, false, true 
        );

        if( null == newPopUp )
        {
            return;
        }

        HotelExpansionPopup popUp = newPopUp.GetComponent<HotelExpansionPopup>();
        int currentLevel = ProgressionModel.Instance.currentLevel;
        int currentFloor = ProgressionModel.Instance.currentHotelLevel;
        int coinCost;
        int requiredLevel;
        int requiredRating;
        ProgressionModel.Instance.GetNextFloorUnlockCostAndLevel( 
            out coinCost, 
            out requiredLevel, 
            out requiredRating
        );

        int requiredFloor = currentFloor + 1;
        // Fills the list for requiredFloor with accumulateFloor false; this is the same floor
        // number the popup is given.
        GuestStaticData.GetAllNonAlloc( m_GuestList, requiredFloor, accumulateFloor: false );

        popUp.Initialize(
            currentFloor + 1, 
            coinCost, 
            currentLevel, 
            requiredLevel,
            hotelManager.GetCurrentTotalStarRating(),
            requiredRating,
            m_GuestList, 
            hotelManager
        );

        PopUpController.Instance.SetCloseButtonOverride( 
            popUp.closeButton.gameObject 
        );

        popUp.OnClose += () =>
        {
            PopUpController.Instance.DismissPopup();
        };


        // Removing before adding keeps exactly one subscription however often the icon is tapped;
        // removing a handler that was never added does nothing.
        hotelManager.OnUpgraded -= HandleHotelManager_OnUpgraded;
        hotelManager.OnUpgraded += HandleHotelManager_OnUpgraded;
    }

    private void HandleHotelManager_OnUpgraded( HotelManager hotelManager )
    {
        // Unsubscribes first, so each subscription triggers HandleUpgradeHotel only once.
        hotelManager.OnUpgraded -= HandleHotelManager_OnUpgraded;

        HandleUpgradeHotel();
    }

    public void HandleUpgradeHotel()
    {
        // The level read here is treated as the floor just reached. Its guests get new GuestData
        // entries before the guest, room and hotel saves, and those saves run even if no
        // HotelManager is found below.
        int newHotelLevel = ProgressionModel.Instance.currentHotelLevel;

        // unlock new guests.
        GuestStaticData.GetAllNonAlloc( m_GuestList, newHotelLevel, accumulateFloor: false );
        for(int i=0, imax=m_GuestList.Count; i<imax; ++i )
        {
            var newGuest = m_GuestList[i];
            GuestData.New( newGuest.guestId );
        }
        GuestData.Save();
        UnlockRoomManager.Save();
        HotelManager.Save();

        HotelManager hotelManager = GetComponentInParent<HotelManager>();
        if( null == hotelManager )
        {
            return;
        }
        // The same remove-then-add pattern, so the guests-unlocked popup is shown once when the
        // upgrade animation finishes.
        hotelManager.OnUpgradeAnimationCompleted -= HandleHotelManager_OnUpgradeAnimationCompleted;
        hotelManager.OnUpgradeAnimationCompleted += HandleHotelManager_OnUpgradeAnimationCompleted;

        Transform cameraTargetTransform = hotelManager.GetCameraTargetTransformForLevel( newHotelLevel );
        // The pan runs only when the level has a camera target, but the view mode is switched to
        // IN_TRANSITION and the HUD hidden either way.
        if( cameraTargetTransform )
        {
            HotelTouchManager.Instance.PanCameraToTarget( 
                cameraTargetTransform, isPopUpDismiss: true, delay: 0.0f, currentViewMode: HotelTouchManager.ViewMode.HOTEL 
            );
        }
        HotelTouchManager.Instance.CurrentViewMode = HotelTouchManager.ViewMode.IN_TRANSITION;
        HUDElementsVisibilityManager.Instance.SetHUDElementsVisibilityMode( HUDElementsVisibilityManager.VisibilityMode.NONE_VISIBLE );
    }

    private void HandleHotelManager_OnUpgradeAnimationCompleted( HotelManager hotelManager )
    {
        // Unsubscribes itself, then shows the guests-unlocked popup with a null first argument and
        // hooks its close.
        hotelManager.OnUpgradeAnimationCompleted -= HandleHotelManager_OnUpgradeAnimationCompleted;

        var asset = Resources.Load<GuestsUnlockedPopup>( typeof( GuestsUnlockedPopup ).Name );
        if( null == asset )
        {
            return;
        }
        var newAsset = PopUpController.Instance.ShowPopup<GuestsUnlockedPopup>( asset.gameObject, true, false, true );
        if( null == newAsset )
        {
            return;
        }
        newAsset.Initialize( null, HotelTouchManager.Instance );
        newAsset.OnClose += GuestsUnlockedPopup_OnClose;
    }

    /// <summary>
    /// Dismisses the popup, then calls Reset on the touch manager, which HandleUpgradeHotel left in
    /// IN_TRANSITION.
    /// </summary>
    private void GuestsUnlockedPopup_OnClose()
    {
        PopUpController.Instance.DismissPopup();
        HotelTouchManager.Instance.Reset();
    }

    /// <summary>
    /// Dismisses the current popup first, then pans to the wishing well with delay 0.5 and opens
    /// SpecialGachaWindow with 5 and whatever guests m_GuestList last held.
    /// </summary>
    public void HandleGachaTokenPopUp_OnConfirm()
    {
        PopUpController.Instance.DismissPopup();
        if( null == m_WishingWellController )
        {
            return;
        }

        HotelTouchManager.Instance.PanCameraToTarget( 
            m_WishingWellController.transform, isPopUpDismiss: true, 
            delay: 0.5f, currentViewMode: HotelTouchManager.ViewMode.HOTEL 
        );

        var resource = Resources.Load<SpecialGachaWindow>( typeof( SpecialGachaWindow ).Name );
        if( null == resource )
        {
            return;
        }
        var newResource = PopUpController.Instance.ShowPopup<SpecialGachaWindow>(
            resource.gameObject
        );

        newResource.Initialize( 5, m_GuestList );
        newResource.OnClose += HandleSpecialGachaWindow_OnClose;

    }

    private void HandleSpecialGachaWindow_OnClose( SpecialGachaWindow window )
    {
        // Unsubscribes itself from the window, then dismisses it and resets the touch manager.
        window.OnClose -= HandleSpecialGachaWindow_OnClose;
        PopUpController.Instance.DismissPopup();
        HotelTouchManager.Instance.Reset();
    }

    #endregion

	#region Private and Protected Method

    private void Start()
    {
        

    }
	
	#endregion
}
