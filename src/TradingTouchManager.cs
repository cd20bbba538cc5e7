/*
 * Touch mode that opens a trading popup and returns to the hotel view when the popup is dismissed.
 * StartHandlingTouches shows the popup and listens for its dismissal, the other TouchManager
 * members have empty bodies, and IsActive returns false.
 */
using Lean;
using UnityEngine;

public class TradingTouchManager : MonoBehaviour, TouchManager {
	public GameObject popup;

    public string GetName() {
        return "TradingTouchManager";
    }

    public bool IsActive() {
        return false;
    }

    public void StartHandlingTouches() {
        PopUpController.Instance.ShowPopup(popup, true, true, false, true);
        PopUpController.Instance.OnPopupDismiss += PopupDismissed;
    }

    public void StopHandlingTouches() {

    }

    public void TouchUpdate() {

    }

    public void TouchLateUpdate() {

    }

    public void onFingerDown(LeanFinger finger) {

    }

    public void onFingerUp(LeanFinger finger) {

    }

    public void PopupDismissed() {
        // Unsubscribing first means this handler runs once for each time the popup is shown.
        PopUpController.Instance.OnPopupDismiss -= PopupDismissed;
        HotelTouchManager.Instance.TransitionHotelView();
    }
}
