/// <summary>
/// One work slot of a production queue: the product it holds and its unlock terms.
/// </summary>
public interface ISlot
{
    int index { get; }

    /// <summary> The product in the slot, or null when the slot is empty. </summary>
    Refinement productData { get; set; }

    bool isEmpty { get; }

    bool isUnlocked { get; set; }

    int unlockLevel { get; set; }

    int unlockCost { get; set; }
}
