/// <summary>
/// Kind of item an inventory entry shows: a product, an unlock key or a decoration.
/// </summary>
public enum InventoryCategory
{
	Product,
	Keys,
	Decoration,
}
