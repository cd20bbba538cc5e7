/*
 * Logs the tutorial popup being exited as a funnel step and then dismisses it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManualPopup : MonoBehaviour
{
    public void HandleClickClose()
    {
        GameObject activePopup = PopUpController.Instance.ActivePopup;
        if (activePopup != null)
        {
            // Removes the "(Clone)" suffix Unity adds to instantiated objects, so the tracked name
            // matches the prefab name.
            string popUpName = activePopup.name.Replace("(Clone)", string.Empty);
            GameTracker.TrackFunnel(popUpName, 5, "Exit the " + popUpName, 9, true);
        }
        PopUpController.Instance.DismissPopup();
    }
}
