/*
 * Handles pointer events for a tooltip: a press opens it, and a release or exit stops it. A
 * SimpleTooltip receives text, localized from textKey when that is set and otherwise the raw text.
 * Any other tooltip gets this object as its target and is activated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public AbstractTooltip productInfoPopupManager;

    public string text;
    public string textKey;

    /// <summary>
    /// Only the draggable subclasses read this flag. It defaults to on.
    /// </summary>
    public bool drag = true;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        SimpleTooltip myTooltip = this.productInfoPopupManager as SimpleTooltip;
        if (myTooltip)
        {
            if (string.IsNullOrEmpty(textKey))
            {
                myTooltip.StartHold(this.text);
            }
            else
            {
                myTooltip.StartHold(TextManager.Instance.GetText(textKey));
            }
        }
        else
        {
            // This null check is reached only on the non-simple path. A null tooltip also fails
            // the as-cast above, so it ends up here.
            if (null == this.productInfoPopupManager) return;
            this.productInfoPopupManager.StartHold(this.gameObject);
            // The tooltip is activated after StartHold, with this trigger as its target.
            this.productInfoPopupManager.gameObject.SetActive(true);
        }
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (this.productInfoPopupManager) this.productInfoPopupManager.StopHold();
	}

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (this.productInfoPopupManager) this.productInfoPopupManager.StopHold();
    }
}
