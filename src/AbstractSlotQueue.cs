/*
 * Holds an ordered list of slots whose indices match their list positions, and answers size,
 * fullness, lookup and occupancy queries over it; subclasses change behavior by overriding the
 * virtual members.
 */
using System.Collections.Generic;
using System.Linq;

public abstract class AbstractSlotQueue : ISlotQueue
{
    private const int DEFAULT_CAPACITY = 3;
    protected List<ISlot> m_Slots = new List<ISlot>();

    public AbstractSlotQueue(int capacity)
    {
        for (int i = 0; capacity > i; i++)
        {
            m_Slots.Add(new Slot(i));
        }
    }

    #region ISlotQueue
    public virtual int capacity 
    {
        get { return m_Slots.Count; }
    }
    
    public virtual bool isFull 
    {
        get
        {
            // Full means no slot is empty, so a queue with no slots at all counts as full.
            return !m_Slots.Any(s => s.isEmpty);
        }
    }
    #endregion


    public void AddSlot(int count)
    {
        int offset = m_Slots.Count;
        // Numbering continues from the current count: with 3 slots, AddSlot(2) adds indices 3 and
        // 4.
        for (int i = 0; count > i; i++)
            m_Slots.Add(new Slot(i + offset));
    }

    public virtual ISlot GetSlotAt(int slotIndex)
    {
        if (0 > slotIndex || m_Slots.Count <= slotIndex)
            return null;
        return m_Slots[slotIndex];
    }

    public virtual ISlot GetSlotByTouchIndex(int slotIndex)
    {
        // default behavior 1:1 mapping, child classes may override to account for locked/premium slots
        return GetSlotAt(slotIndex);
    }

    public virtual bool TryPutProductAtSlot(int slotIndex, Refinement productData)
    {
        return false;
    }

    public int GetOccupiedSlotCount()
    {
        // Slots holding a completed product are not counted as occupied.
        return m_Slots.Count(s => !s.isEmpty && !s.productData.isCompleted);
    }

    public virtual void Refresh() { }
}
