/*
 * Raises closeClicked for any subscribers, then returns the hotel touch manager to its hotel view.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
    public delegate void clickedClose();

    public event clickedClose closeClicked;


    public void onClose()
    {
        if (closeClicked != null) {
            closeClicked();
        }

        HotelTouchManager.Instance.TransitionHotelView();
    }
}
