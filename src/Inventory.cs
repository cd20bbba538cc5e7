/*
 * Keeps one shared inventory as a map from item id to held quantity, created by StaticInit and
 * dropped by StaticClean. Adding or deducting items writes the whole map through the static Save,
 * which like Load acts on Instance, so StaticInit must run first. Every mutator except Reset then
 * raises OnUpdate. Product checks compare ingredient counts from GameConfig with held stock, and
 * capacity compares the sum of all quantities with a level-based cap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory
{
	public delegate void UpdateDelegate();

	public UpdateDelegate OnUpdate;
	static string INVENTORY_FILE_NAME = "Inventory";

	[Persister.CloudSerialized]
	Dictionary<int, int> inventoryItems = new Dictionary<int, int>();
	static Inventory instance;

	private int FAKE_INVENTORY_CAP = 999;


	public static Inventory Instance
	{
		get { return instance; }
	}

	// --------------------------------------------
	// STATIC INITIALIZATION FUNCTIONS
	// --------------------------------------------
    [StaticClean]
    public static void StaticClean()
    {
        instance = null;
    }

	[StaticInit(100)]
	public static void StaticInit()
	{
		// Repeated calls keep the existing instance; a fresh one is made only after StaticClean.
		if(instance != null)
			return;

		instance = new Inventory();
	}

    public void Reset()
	{
		inventoryItems.Clear();

		Save();
	}


	public List<int> productsIds { get { return inventoryItems.Keys.ToList(); } }

	public Dictionary<string, string> GetProductAmounts()
	{
		return inventoryItems.ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.ToString());

	}

	public int GetItemQuantity(int id)
	{
		int items = 0;
		// TryGetValue leaves 0 for an unknown id, so absent items read as zero.
		inventoryItems.TryGetValue(id, out items);
		return items;
	}

	public void DeductResources(List< ItemWithQuantity<int> > items)
	{

				foreach (ItemWithQuantity<int> item in items)
				{
					int currentItem = GetItemQuantity(item.Item);

					// Items not held are skipped, so no new entries are created.
					if (0 >= currentItem)
						 continue;

					int diff = currentItem -  item.Quantity;
					// Clamped at zero: holding 3 and deducting 5 stores 0.
					inventoryItems[item.Item] = Mathf.Max(diff, 0);
				}

	    Save();

		if (OnUpdate != null)
		{
			OnUpdate();
		}

	}


	public void AddItem(int id, int quantity)
	{
	    if (inventoryItems.ContainsKey(id))
	    {
	        inventoryItems[id] += quantity;
	    }
        else
	    {
	        inventoryItems[id] = quantity;
	    }

	    Save();

        if (OnUpdate != null)
        {
            OnUpdate();
        }
    }

	public static void Load()
	{
	    Persister.Load(INVENTORY_FILE_NAME, Instance);
	}

	public static void Save()
	{
		PlayerDataManager.instance.Save(INVENTORY_FILE_NAME, Instance);
	}

	public bool HasResourcesToCreateProduct(int productTypeId, List<ItemWithQuantity<int>> missingItems)
	{
		var product = GameConfig.Instance.products[productTypeId];

		bool hasResources = true;

		var productIngredients = (Dictionary<Dictionary<string, object>, int>)product["products"];

		foreach (var productPair in productIngredients)
		{
			int itemId = productPair.Key.GetAs<string, object, int>("id");
			// Example: needing 4 and holding 1 gives a shortfall of 3; holding 6 gives -2, which
			// clamps to 0 and counts as satisfied.
			int diff = productPair.Value - GetItemQuantity(itemId);
			int amount = Mathf.Max(diff, 0);

			bool currentResult = amount <= 0;
			hasResources &= currentResult;
			// The loop does not stop at the first shortfall, so every missing ingredient is listed
			// when missingItems is given.
			if (!currentResult && missingItems != null)
			{
				missingItems.Add(new ItemWithQuantity<int>(itemId, amount));
			}
		}

		return hasResources;
	}

	public void DeductResourcesToCreateProduct(int productTypeId)
	{
		var product = GameConfig.Instance.products[productTypeId];

	    // Base products deduct nothing, and then neither Save nor OnUpdate runs.
	    if ((bool) product["is_base"] == false)
	    {
	        var productIngredients = (Dictionary<Dictionary<string, object>, int>) product["products"];

	        foreach (var productPair in productIngredients)
	        {
	            int itemId = productPair.Key.GetAs<string, object, int>("id");

	            int amount;
	            if (inventoryItems.TryGetValue(itemId, out amount))
	            {
	                int diff = amount - productPair.Value;
	                inventoryItems[itemId] = Mathf.Max(diff, 0);
	            }


	        }

	        Save();

	        if (OnUpdate != null)
	            OnUpdate();

	    }
	}


	public int GetTotalNumberOfItems()
	{
		int itemCount = 0;

		foreach (var item in inventoryItems)
		{
			// Sums quantities, not distinct ids: 3 of one item and 2 of another count as 5.
			itemCount += GetItemQuantity(item.Key);
		}

		return itemCount;
	}


	public int GetCurrentInventoryCap()
    {
		// Levels below 2 cap at 15.
		if (ProgressionModel.Instance.currentLevel < 2)
		{
			return 15;
		}
		else
		{
			return FAKE_INVENTORY_CAP;
		}

	}

	public bool HasEmptySlot(int count)
	{
		return count <= GetEmptySlotCount();
	}



	public int GetEmptySlotCount()
	{
		int totalItemCount = GetTotalNumberOfItems();

		// Negative when held items exceed the cap; IsFull treats zero or below as full.
		return GetCurrentInventoryCap() - totalItemCount;
	}

	public bool IsFull()
	{
		return 0 >= GetEmptySlotCount();
	}


}
