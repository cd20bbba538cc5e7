/*
 * Unlock popup variant whose dismissal defers to the shared PopUpController.
 */
using UnityEngine;

public class UnlockWishingWell:UnlockPopupManager 
{
    public override void DismissPopup()
    {
		PopUpController.Instance.DismissPopup();
    }
}
