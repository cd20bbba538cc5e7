/// <summary>
/// Immutable pairing of an item of type T with an integer quantity, both fixed by the constructor.
/// </summary>
public class ItemWithQuantity<T>
{
	private readonly T _item;
    private readonly int _quantity;

	public ItemWithQuantity(T item, int quantity)
    {
		_item = item;
		_quantity = quantity;
    }

	public int Quantity
	{
		get { return _quantity; }
	}

	public T Item
	{
		get { return _item; }
	}
}
