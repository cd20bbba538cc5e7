/*
 * Handles taps on the wishing well: Play pans the camera to it and triggers its TappableComponent.
 * ShowPopup opens either an unlock notice or the wishing well UI, depending on whether the player
 * has reached the floor 2 unlock level. For the real UI, a one-shot dismiss handler resets the
 * touch manager once the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TappableComponent))]
public class WishingWellController : MonoBehaviour
{
    public Transform cameraTarget;
    public GameObject unlockWishingWellPopUpPrefab;

    public void Play()
    {
        // Focus on this
        HotelTouchManager touchManager = HotelTouchManager.Instance;
        if (touchManager)
        {
            touchManager.PanCameraToTarget(transform, true, 0.5f, false, HotelTouchManager.ViewMode.HOTEL);
        }

        // Animate wishing well, tell game logic to start casting wish
        TappableComponent tappableComponent = GetComponent<TappableComponent>();
        tappableComponent.Tap();
    }

    public void ShowPopup(GameObject wishingWellUI)
    {
        // The well counts as locked below the unlock level of floor 2.
        int unlockEventLevel = ProgressionModel.Instance.GetFloorUnlockLevel(2);
        if (ProgressionModel.Instance.currentLevel < unlockEventLevel)
        {
            PopUpController.Instance.ShowPopup(unlockWishingWellPopUpPrefab, true, false, false, true);
        }
        else
        {
            PopUpController.Instance.ShowPopup(wishingWellUI);
            // Removing the handler before adding it keeps repeat opens from registering it twice.
            PopUpController.Instance.OnPopupDismiss -= HandlePopupDismiss;
            PopUpController.Instance.OnPopupDismiss += HandlePopupDismiss;
        }
    }

    private void HandlePopupDismiss()
    {
        // The handler removes itself, so it runs once per opened popup.
        PopUpController.Instance.OnPopupDismiss -= HandlePopupDismiss;
        HotelTouchManager touchManager = HotelTouchManager.Instance;
        if (touchManager)
        {
            touchManager.Reset();
        }
    }
}
