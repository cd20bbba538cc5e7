/*
 * Queue whose slots all run independently: a product goes into the touched slot only if that slot
 * is empty, and its timer starts at once.
 */
using UnityEngine;

public class ParallelSlotQueue : AbstractSlotQueue
{
    public ParallelSlotQueue (int capacity) : base(capacity)
    {
    }

    public override bool TryPutProductAtSlot (int slotIndex, Refinement productData)
    {
        ISlot slot = GetSlotByTouchIndex(slotIndex);
        if (slot == null || !slot.isEmpty)
        {
            return false;
        }
        
        slot.productData = productData;
        slot.productData.startTimer();

        return true;
    }
}
