/// <summary>
/// The slots of one production building and the rule by which products enter and move through
/// them (in parallel, or one after another).
/// </summary>
public interface ISlotQueue
{
    int capacity { get; }

    bool isFull { get; }

    ISlot GetSlotAt(int slotIndex);

    /// <summary> The slot a touch or drop on the given index puts a product into. </summary>
    ISlot GetSlotByTouchIndex(int slotIndex);

    bool TryPutProductAtSlot(int slotIndex, Refinement productData);

    /// <summary> Products still in progress. </summary>
    int GetOccupiedSlotCount();

    /// <summary> Starts the timers that may run now and moves finished products on. </summary>
    void Refresh();
}
