/// <summary>
/// Holds one slot's position, its product (null when empty) and its unlock flag, level and cost;
/// the index is fixed at construction.
/// </summary>
public class Slot : ISlot
{
    public Slot(int index)
    {
        this.index = index;
    }

    public int index
    {
        get; private set;
    }

    public Refinement productData
    {
        get; set;
    }

    public bool isEmpty
    {
        get { return null == productData; }
    }

    public bool isUnlocked
    {
        get; set;
    }

    public int unlockLevel
    {
        get; set;
    }

    public int unlockCost
    {
        get; set;
    }
}
