/*
 * Opens the given popup and calls onShow on its SettingsPopup component, which the popup must
 * carry.
 */
using UnityEngine;

using UnityEngine.UI;

public class SettingsButtonManager : MonoBehaviour {

    public SettingsButtonManager() : base() { }

    public void ShowPopup(GameObject button)
    {
        GameObject newPopUp = PopUpController.Instance.ShowPopup( button, true, false, false, true );
        SettingsPopup popUp = newPopUp.GetComponent<SettingsPopup>();
        popUp.onShow();
	}
}
