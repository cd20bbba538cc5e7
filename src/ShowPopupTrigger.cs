/*
 * Forwards the given popup object to PopUpController with its default options.
 */
using UnityEngine;
using DG.Tweening;

public class ShowPopupTrigger : MonoBehaviour
{
    public ShowPopupTrigger() : base() { }

    public void ShowPopup( GameObject popup )
    {
        PopUpController.Instance.ShowPopup( popup );
    }
}
