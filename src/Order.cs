/*
 * Holds an order's cloud-serialized data, namely its rewards, ids and required items, and checks
 * each required item against Inventory.Instance stock.
 */
using System.Collections.Generic;
using UnityEngine;

public class Order
{
	/// <summary>
	/// Shared placeholder with id 0 and quantity 0, returned for indexes past the end.
	/// </summary>
	static readonly ItemWithQuantity<int> Empty = new ItemWithQuantity<int>(0, 0);

	[Persister.CloudSerialized]
	public uint uniqueId;

	[Persister.CloudSerialized]
	public int xp;

	[Persister.CloudSerialized]
	public int gold;

	[Persister.CloudSerialized]
	public int rewardId;

	[Persister.CloudSerialized]
	public int guestId;

	[Persister.CloudSerialized]
	public int poolId;

	[Persister.CloudSerialized]
	public List<ItemWithQuantity<int>> items = new List<ItemWithQuantity<int>>();


	public ItemWithQuantity<int> GetItem(int index)
	{
		if (items.Count <= index)
			return Empty;

		return items[index];
	}

	public int GetMissingCount(int index)
	{
		if (items.Count <= index)
			return 0;

		int itemId = items[index].Item;
		// Example: needing 5 and holding 2 gives 3 missing; holding more gives 0.
		int diff = items[index].Quantity - Inventory.Instance.GetItemQuantity (itemId);
		int amount = Mathf.Max(diff, 0);

		return amount;
	}

	public bool IsReadyToBeFilled(List<ItemWithQuantity<int>> missingItems = null)
	{
		bool ready = true;

		// Checks every item without stopping early, so missingItems gets every shortfall.
		foreach(var item in items)
		{
			int diff = item.Quantity - Inventory.Instance.GetItemQuantity(item.Item);
			int amount = Mathf.Max(diff, 0);

			bool currentResult = amount <= 0;
			ready &= currentResult;
			if (!currentResult && missingItems != null)
			{
				missingItems.Add(new ItemWithQuantity<int>(item.Item, amount));
			}
		}

		return ready;
	}
}
