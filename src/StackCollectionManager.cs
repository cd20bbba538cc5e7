/*
 * Shows finished products waiting to be collected as a row of icons, one per `stackItems` entry.
 * Taps, or the pointer entering during a collection drag, collect the oldest one. `Add` subscribes
 * to each refinement's `onCollected`, so a product leaves the list only once it is actually
 * collected. The icons refresh after every change, and the object deactivates shortly after the
 * list empties. `EnableStack` reactivates it and cancels a pending deactivation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StackCollectionManager : MonoBehaviour
{
    public Image[] stackItems;
    private List<Refinement> _refinements = new List<Refinement>();
    private GameObject fxCollection;
    public GameObject anchor;

    public int Count { get { return _refinements.Count; } }

    [HideInInspector]
    public bool stackEnabled = false;

    public void ChangeStackCollectionManagerParent(Transform newParent)
    {
        transform.SetParent(newParent);
    }

    public void Start()
    {        
        UpdateStackRepresentation();
    }

    public void Add(Refinement refinement)
    {
        // The matching unsubscribe happens in `refinementCollected` when the product is collected.
        refinement.onCollected += refinementCollected;
        _refinements.Add(refinement);
        UpdateStackRepresentation();
    }

    public void refinementCollected(Refinement refinement)
    {
        refinement.onCollected -= refinementCollected;
        _refinements.Remove(refinement);
        UpdateStackRepresentation();
    }

    public void onButtonEnter()
    {
        // Entering the button collects only while a drag started by `onButtonDown` is active.
        if (HotelTouchManager.collectionActive)
        {
            onClick();
        }
    }

    public void onButtonDown()
    {
        onClick();
        // For dragging collection
        HotelTouchManager.collectionActive = true;
    }

    public void collect(Refinement r)
    {
        if (false == Inventory.Instance.HasEmptySlot(r.Quantity))
        {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-inventory_full"), 100f, 2f);
            return;
        }
		// Collecting does not remove the item here; removal waits for its `onCollected` callback.
		r.collect(anchor.transform.position, transform.localScale * 2);
    }

    public void onClick()
    {
        if (_refinements.Count == 0)
            return;

        // The oldest item (index 0) is always collected first.
        var refinement = _refinements[0];
        if (false == Inventory.Instance.HasEmptySlot(refinement.Quantity))
        {
            FloatingFeedbackTextManager.Instance.ShowText(TextManager.Instance.GetText("floating_text-inventory_full"), 100f, 2f);
            return;
        }
		refinement.collect(anchor.transform.position, transform.localScale * 2);
    }

    public void UpdateStackRepresentation()
    {
        for (int i = 0; i < stackItems.Length; ++i)
        {
            // Icon i is shown when the list has more than i items. Example: with 5 icons and 3
            // items, icons 0–2 show and 3–4 are disabled. Items beyond the icon count get no icon.
            if (_refinements.Count - 1 >= i)
            {
                stackItems[i].enabled = true;
                stackItems[i].sprite = (Sprite)GameConfig.Instance.products[_refinements[i].ProductId]["icon"];
            }
            else if( stackItems[i].enabled )
                stackItems[i].enabled = false;
        }

        if (_refinements.Count == 0)
        {
            // Deactivation waits 0.1 s, so `EnableStack` can cancel it if a new product arrives
            // first. `stackEnabled` drops to false at once.
            Invoke("DefferedDisableStack", 0.1f);
            stackEnabled = false;
        }
    }

    void DefferedDisableStack()
    {
        gameObject.SetActive(false);
    }

    public void EnableStack()
    {
        CancelInvoke("DefferedDisableStack");
        gameObject.SetActive(true);
        stackEnabled = true;
    }
}
