/*
 * Queue that runs products one after another: a new product goes into the first empty slot and
 * depends on the last queued product, and Refresh keeps the head slot's timer running. When the
 * head is empty or done, Shift moves every product one slot forward. It also renames slot ids to
 * match their new index and re-links each dependency to the product now ahead of it. The old head
 * gets a fresh free slot id so that its id does not clash with the moved products.
 */
using System;
using System.Linq;
using UnityEngine;

public class SerialSlotQueue : AbstractSlotQueue
{
    public SerialSlotQueue (int capacity) : base(capacity)
    {
    }

    /// <summary>
    /// The touched index is not read: the first empty slot in capacity order is returned, or null
    /// when every slot is occupied.
    /// </summary>
    public override ISlot GetSlotByTouchIndex (int slotIndex)
    {
        for (int i = 0, slotCount = capacity; i < slotCount; ++i) {
            ISlot slot = GetSlotAt(i);
            if (slot != null && slot.isEmpty) {
                return slot;
            }
        }
        
        return null;
    }

    private Refinement GetLastAddedProduct()
    {
        int count = m_Slots.Count;
        for (int i = count - 1; 0 <= i; --i)
        {
            ISlot slot = m_Slots[i];
            if (!slot.isEmpty) {
                return slot.productData;
            }
        }

        return null;
    }

    /// <summary>
    /// No timer starts here; Refresh starts it once the product reaches the head.
    /// </summary>
    public override bool TryPutProductAtSlot (int slotIndex, Refinement productData)
    {
        ISlot slot = GetSlotByTouchIndex(slotIndex);
        if (slot == null || !slot.isEmpty)
        {
            return false;
        }

        Refinement lastAddedProduct = GetLastAddedProduct();

        slot.productData = productData;
        slot.productData.dependsOn = lastAddedProduct;

        return true;
    }

    /// <summary>
    /// Keeps the text before the last underscore, so kitchen_3 gives kitchen, and
    /// GetNewSlotID("kitchen_3", 2) gives kitchen_2. An id without an underscore makes Substring
    /// throw.
    /// </summary>
    private string GetSlotCategory(string slotId)
    {
        return slotId.Substring(0, slotId.LastIndexOf("_"));
    }

    private string GetNewSlotID(string slotId, int newSlotIndex)
    {
        return GetSlotCategory(slotId) + "_" + newSlotIndex;
    }

    private void Shift()
    {
        if (m_Slots.Count == 0) {
            return;
        }

        ISlot firstSlot = m_Slots.First();

        // If first slot is empty do nothing
        if (!firstSlot.isEmpty)
        {
            string slotId = firstSlot.productData.SlotId;
            string newTopSlotId = Refinement.GetFreeSlotId(GetSlotCategory(slotId) + "_", 100, 100);
            UberDebug.LogChannel("Product", "new slot id = " + newTopSlotId);
            firstSlot.productData.changeSlotId(newTopSlotId);
        }

        // Shift products in slots
        int endIndex = m_Slots.Count;
        for (int i = 0; i < endIndex; ++i)
        {
            ISlot slot = m_Slots[i];

            Refinement product = slot.productData;
            Refinement nextProduct = null;
            if (endIndex > i + 1)
            {
                ISlot nextSlot = m_Slots[i+1];
                nextProduct = nextSlot.productData;
            }
            slot.productData = nextProduct;
            if (slot.productData != null)
            {
                string slotId = slot.productData.SlotId;
                slot.productData.changeSlotId(GetNewSlotID(slotId, slot.index));
                // The moved product depends on the former occupant of its new slot, which now sits
                // one slot ahead. The link is dropped if that occupant is absent or already
                // completed.
                slot.productData.dependsOn = product == null || product.isCompleted ? null : product;
            }
        }
    }

    public override void Refresh ()
    {
        if (m_Slots.Count == 0) {
            return;
        }
    
        ISlot firstSlot = m_Slots.First();

        if (firstSlot == null) {
            Debug.LogWarning("Missing slot.");
            return;
        }

        // A running head only needs its timer ensured. An empty or completed head triggers a
        // shift, after which the new head's timer starts.
        if(!firstSlot.isEmpty && !firstSlot.productData.isCompleted) {
            if (!firstSlot.productData.Timer.isRunning) {
                firstSlot.productData.startTimer();
            }

            return;
        }

        Shift();

        if (!firstSlot.isEmpty) {
            firstSlot.productData.startTimer();
        }
  
    }
}
