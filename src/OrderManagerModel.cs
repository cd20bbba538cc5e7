/*
 * Holds a singleton list of order slots, with at most one slot per guest through the check-in
 * path, and builds each order's items and rewards from GameConfig tables. Guest check-in and
 * check-out events create and remove slots. CreateSlotOrder tries the predefined sequence first,
 * then the guest's fixed pool, then a weighted random generator driven by player level. Delivery,
 * fulfilment, deletion and refresh update the slots, inventory, currency and XP, and most slot
 * changes are persisted through Save. StaticInit must create Instance before Initialize, Save or
 * Load run, because the static Save and Load work through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OrderManagerModel
{
    /// <summary>
    /// Count of predefined orders handed out so far. It is both the next index into
    /// predefined_orders and the value that ShouldUsePredefinedOrder compares against the table
    /// size, and it is persisted by Save and Load.
    /// </summary>
    private int predefinedOrderUsed;

    private Inventory inventory;

    public delegate void UpdateDelegate();
    public UpdateDelegate OnUpdate;
    public UpdateDelegate OnReset;
    public UpdateDelegate OnUpdateSlots;

    /// <summary>
    /// The static events start as empty delegates, so they can be raised without a null check as
    /// long as StaticInit has run after StaticClean.
    /// </summary>
    public static event Action<OrderSlot> OnNewOrderForGuest = delegate { };
    public static event Action<int> OnOrderForGuestUpdated = delegate { };
    public static event Action<int> OnOrderForGuestRemoved = delegate { };

    /// <summary>
    /// Shared instance used by the static Save and Load. The constructor is private, so StaticInit
    /// is the only place it is created.
    /// </summary>
    public static OrderManagerModel Instance = null;

    private List<OrderSlot> orderSlots = new List<OrderSlot>();

    private System.Random rng = new System.Random();

    /// <summary>
    /// Set only by OrderFulfilled, so it holds the last order whose rewards were granted, not the
    /// last one delivered.
    /// </summary>
    public Order lastCompletedOrder
    {
        get;
        private set;
    }
    /// <summary>
    /// Key under which Save writes and Load reads the slot list and the predefined-order counter.
    /// </summary>
    private static readonly string ORDER_MANAGER_MODEL_FILE_NAME = "OrderManagerModel";

    [StaticClean]
    public static void StaticClean()
    {
        // Setting the events to null here means raising them throws until StaticInit assigns the
        // empty delegates again.
        Instance = null;
        OnNewOrderForGuest = null;
        OnOrderForGuestUpdated = null;
        OnOrderForGuestRemoved = null;
    }
    [StaticInit(200)]
    public static void StaticInit()
    {
        // Keeps an existing Instance, so repeated init calls keep the slot list. The events are
        // still re-armed each time.
        if (Instance == null)
        {
            Instance = new OrderManagerModel();
        }

        OnNewOrderForGuest = delegate { };
        OnOrderForGuestUpdated = delegate { };
        OnOrderForGuestRemoved = delegate { };
    }
    private OrderManagerModel()
    {

    }

    public void Initialize(Inventory inventory)
    {
        this.inventory = inventory;

        // Removing before adding keeps exactly one subscription per handler, even if Initialize is
        // called more than once.
        inventory.OnUpdate -= OnInventoryUpdate;
        inventory.OnUpdate += OnInventoryUpdate;

        GuestRoom.OnGuestCheckedIn -= onGuestCheckIn;
        GuestRoom.OnGuestCheckedOut -= onGuestCheckOut;

        GuestRoom.OnGuestCheckedIn += onGuestCheckIn;
        GuestRoom.OnGuestCheckedOut += onGuestCheckOut;

    }

    /// <summary>
    /// Drops every undelivered slot of the leaving guest and raises the removed event once per
    /// dropped slot. Delivered slots for that guest stay in the list. It then offers a new slot to
    /// one remaining guest who has no order.
    /// </summary>
    public void onGuestCheckOut(int guestId)
    {
        List<OrderSlot> removals = new List<OrderSlot>();

        UberDebug.LogChannel("Orders", "Guest checking out " + guestId);
        foreach (var order in orderSlots)
        {
            if (order.order.guestId == guestId && !order.isDelivered)
            {
                OnOrderForGuestRemoved(order.order.guestId);
                removals.Add(order);
            }
        }

        // Removal happens after the loop because removing from orderSlots while the foreach
        // enumerates it would throw.
        orderSlots.RemoveAll(x => removals.Contains(x));

        // The query is lazy, so it reads orderSlots after the removals above. A guest whose slot
        // was just dropped is therefore counted as having no order, but IsGuestCheckingOut
        // excludes the leaving guest.
        var guestIdsWithOrders = orderSlots.Select(x => x.order.guestId);
        var guestsWithoutOrders = GuestRoom.GuestsInRooms.Select(x => x.Key).Where(k => !guestIdsWithOrders.Contains(k) && !GuestRoom.IsGuestCheckingOut(k));

        if (guestsWithoutOrders.Any())
        {
            UberDebug.LogChannel("Orders", "Attempting to generate new order for Guest " + guestsWithoutOrders.First());
            // Only the first eligible guest gets a slot. CreateOrderSlotForNewGuest may still
            // decline when the order cap is reached.
            CreateOrderSlotForNewGuest(guestsWithoutOrders.First());
        }

        Save();

        if (OnUpdate != null)
            OnUpdate();
    }

    private void onGuestCheckIn(int guestId)
    {
        // Any existing slot for this guest, delivered or not, blocks a second slot. This keeps
        // check-in at one slot per guest.
        foreach (var slot in orderSlots)
        {
            if (slot.order.guestId == guestId)
            {
                UberDebug.LogChannel("Orders", "Existing order found, bailing.");
                return;
            }
        }

        UberDebug.LogChannel("Orders", "Attempting to creating new order for guest " + guestId);
        CreateOrderSlotForNewGuest(guestId);
    }

    public void Reset()
    {
        // Clears without calling Save or raising the removed events. Only OnReset listeners hear
        // about it.
        orderSlots.Clear();
        if (OnReset != null)
            OnReset();
    }

    private void OnInventoryUpdate()
    {
        if (OnUpdate != null)
            OnUpdate();
    }

    public List<OrderSlot> GetOrderSlots()
    {
        // Return copy, so that FindOrNull doesn't get messed up
        return orderSlots.ToList();
    }

    /// <summary>
    /// Fills the order from the predefined_orders entry at key predefinedOrderUsed + 1, and that
    /// key also becomes the rewardId. For example, with the counter at 2 it reads entry 3, sets
    /// rewardId 3 and leaves the counter at 3.
    /// </summary>
    private Order UsePredefinedOrder(Order order)
    {
        int idx = predefinedOrderUsed;

        var json = GameConfig.Instance.predefined_orders[idx+1];
        order.rewardId = idx + 1;
        UberDebug.LogChannel("Orders", "Assigning rewardId " + order.rewardId);

        // Reads up to six productN_id and productN_qty pairs. A pair with a zero id or zero
        // quantity is skipped, and later pairs are still read.
        for (int i = 0; i < 6; ++i)
        {
            int item = json.GetAs("product" + (i + 1) + "_id", 0);
            int qty = json.GetAs("product" + (i + 1) + "_qty", 0);
            if (item != 0 && qty != 0)
                order.items.Add(new ItemWithQuantity<int>(item, qty));
        }

        order.gold = json.GetAs("reward_soft_currency1", 0);
        order.xp = json.GetAs("reward_xp", 0);

        idx++;
        predefinedOrderUsed = idx;
        UberDebug.LogChannel("Orders", "predefined orders used is now " + idx);

        // Pool id 0 marks an order that did not come from orders_fixed. The random path also uses
        // 0.
        order.poolId = 0;
        TrackOrderHelper(order);
        return order;
    }
    /// <summary>
    /// Picks from the orders_fixed rows whose guest_id matches this guest and whose level equals
    /// the current player level exactly. The row is chosen by the guest's fixedOrdersUsed counter,
    /// for example the third matching row when that counter is 2. It returns null when no row
    /// matches or the counter is past the end, and the caller then falls back to the random
    /// generator.
    /// </summary>
    private Order UseFixedOrder(Order order)
    {
        int playerLevel = ProgressionModel.Instance.currentLevel;

        //We expect the fixed order pool to be exhausted before the player reaches level 20.
        var ordersForPlayerLevelForGuest = GameConfig.Instance.orders_fixed
            .Where(x => x.Value.GetAs<string, object, int>("guest_id", 0) == order.guestId)
            .Where(x => x.Value.GetAs<string, object, int>("level", 0) == playerLevel)
            .Select(x => x.Value)
            .ToArray();

        if (ordersForPlayerLevelForGuest.Length == 0)
        {
            Debug.LogWarning(string.Format("No available fixed order for guest id = {0}, player level = {1}", order.guestId, playerLevel));
            return null;
        }

        var guestData = GuestData.Get(order.guestId);
        var dict = (Dictionary<string, object>)null;
        
        if(!ordersForPlayerLevelForGuest.TryGetElementAt(guestData.fixedOrdersUsed, out dict))
        {
            Debug.LogWarning(string.Format("Out of range fixed order index: [{0} <= {1}]", ordersForPlayerLevelForGuest.Length, guestData.fixedOrdersUsed));
            return null;
        }
        
        // The counter advances before the order is filled, so each fixed row is used at most once
        // per guest.
        guestData.FixedOrdersUsed(guestData.fixedOrdersUsed + 1);
        
        PopulateFixedOrderFromData(order, dict);

        order.poolId = dict.GetAs<string, object, int>("id", 0);
        TrackOrderHelper(order);
        return order;
    }
    private void TrackOrderHelper(Order order)
    {
        // Always reports six item slots and the current inventory count of each item, whatever the
        // number of items the order actually has.
        GameTracker.TrackOrderCreate(ProgressionModel.Instance.currentLevel, order.guestId, (int)order.uniqueId,
        order.xp, order.gold,
        order.GetItem(0).Item, order.GetItem(0).Quantity,
        order.GetItem(1).Item, order.GetItem(1).Quantity,
        order.GetItem(2).Item, order.GetItem(2).Quantity,
        order.GetItem(3).Item, order.GetItem(3).Quantity,
        order.GetItem(4).Item, order.GetItem(4).Quantity,
        order.GetItem(5).Item, order.GetItem(5).Quantity,
        order.poolId, inventory.GetItemQuantity(order.GetItem(0).Item),
        inventory.GetItemQuantity(order.GetItem(1).Item), inventory.GetItemQuantity(order.GetItem(2).Item),
        inventory.GetItemQuantity(order.GetItem(3).Item), inventory.GetItemQuantity(order.GetItem(4).Item),
        inventory.GetItemQuantity(order.GetItem(5).Item));

    }
    /// <summary>
    /// Reads xp and sc as floats and truncates them to ints. Up to four productN and qtyN pairs are
    /// read, and the first pair with a zero id or quantity stops the loop, so later pairs are
    /// ignored.
    /// </summary>
    private void PopulateFixedOrderFromData(Order order, Dictionary<string, object> data)
    {
        order.xp =  (int)data.GetAsFloat("xp", 0);
        order.gold = (int)data.GetAsFloat("sc", 0);

        order.items.Clear();
        
        for(int i = 1; i <= 4; ++i)
        {
            int item = data.GetAs("product" + i, 0);
            int qty = data.GetAs("qty" + i, 0);
            if (item == 0 || qty == 0)
                break;

            order.items.Add(new ItemWithQuantity<int>(item, qty));
        }
    }

    /// <summary>
    /// The cap comes from the order_slots row indexed by the number of occupied rooms. Only slots
    /// whose order is not null count, delivered ones included. For example, with 3 guests and
    /// order_cap 2, two existing orders block a third.
    /// </summary>
    private bool OrderCapReached()
    {
        int GuestCount = GuestRoom.GuestsInRooms.Count;
        int order_cap = GameConfig.Instance.order_slots[GuestCount].GetAs<string, object, int>("order_cap", 0);

        int ordersCreated = orderSlots.Count(x => x.order != null);
        UberDebug.LogChannel("Orders", "order cap check " + ordersCreated + " >= " + order_cap);
        return ordersCreated >= order_cap;
    }

    /// <summary>
    /// Entry point for a fresh slot. It respects the order cap and binds the order to the given
    /// guest, so the guest is never switched.
    /// </summary>
    public void CreateOrderSlotForNewGuest(int guestId)
    {
        if(OrderCapReached())
        {
            UberDebug.LogChannel("Orders", "Order cap reached. Bailing");
            return;
        }
        UberDebug.LogChannel("Orders", "Creating new order slot for guest id " + guestId);

        OrderSlot newSlot = new OrderSlot();

        CreateOrderForSlot(newSlot, guestId, true);
    }

    /// <summary>
    /// Also used to regenerate an order for an existing slot. The slot is removed first and added
    /// back only when an order was produced, so a slot whose regeneration fails drops out of the
    /// list. OnNewOrderForGuest is raised before the slot is added back. Save runs in both cases.
    /// </summary>
    public void CreateOrderForSlot(OrderSlot orderSlot, int guestId, bool useGuestId = false)
    {
        orderSlot.order = CreateSlotOrder(guestId, useGuestId);

        orderSlots.Remove(orderSlot);

        if (orderSlot.order != null)
        {
            orderSlot.isDelivered = false;

            // The deletion timer length comes from the guest's rarity row. Any running countdown
            // is replaced by a new PersistentTimer.
            int rarity = GameConfig.Instance.guests[guestId].GetAs<string, object, int>("guest_rarity", 0);
            int respawnTime = GameConfig.Instance.guest_rarity[rarity].GetAs<string, object, int>("order_respawn_time", 0);

            orderSlot.timerLengthSec = respawnTime;
            orderSlot.deletionTimer = new PersistentTimer();
            OnNewOrderForGuest(orderSlot);
            orderSlots.Add(orderSlot);
        }


        Save();
    }

    private bool ShouldUsePredefinedOrder()
    {
        // Predefined orders are used only below level 6 and only until the counter reaches the
        // table size. BypassPredefinedOrders ends this early by setting the counter to that size.
        return (ProgressionModel.Instance.currentLevel < 6
            && predefinedOrderUsed < GameConfig.Instance.predefined_orders.Count);
    }

    private bool ShouldUseFixedOrder(int guestId)
    {
        var guestData = GuestData.Get(guestId);         //We expect to use 20 fixed orders in total before the player reaches level 20. In case we miss the sanity check in our assumption, we use a additional limit check on per guest basis.
        // Fixed orders apply from level 6 through 20 inclusive, so they take over exactly where
        // predefined orders stop.
        if (guestData.fixedOrdersUsed < 20 && ProgressionModel.Instance.currentLevel >= 6 && ProgressionModel.Instance.currentLevel <= 20)
        {
            //Enable New fixed order algorithm
            return true;
        }
        else
        {
            //Fallback to Random order algorithm
            return false;
        }
    }

    /// <summary>
    /// Builds a new order with a fresh unique id. With useGuestId false it tries to hand the order
    /// to another guest, chosen at random among guests who have no order, are not checking out and
    /// are not the current guest, and it keeps the current guest if none qualifies. It returns null
    /// for guest 0 or a guest who is checking out. Otherwise it uses the first source that yields
    /// an order: predefined, fixed, then random.
    /// </summary>
    private Order CreateSlotOrder(int guestId, bool useGuestId)
    {
        Order newOrder = new Order();
        newOrder.uniqueId = ProgressionModel.Instance.IncrementLastOrderId();
        newOrder.guestId = guestId;

        if (!useGuestId)
        {
            UberDebug.LogChannel("Orders", "Attempt to switch guest on order");

            // Switching is only tried when more than one guest occupies a room, since with one
            // guest the only candidate is the current one.
            var numGuests = GuestRoom.GuestsInRooms.Count;
            if (numGuests > 1)
            {
                var guestIdsWithOrders = orderSlots.Select(x => x.order.guestId);
                foreach (var id in guestIdsWithOrders)
                {
                    UberDebug.LogChannel("Orders", "Guest " + id + " has order");
                }

                var guestsWithoutOrders = GuestRoom.GuestsInRooms.Select(x => x.Key).Where(k => k != guestId && !guestIdsWithOrders.Contains(k) && !GuestRoom.IsGuestCheckingOut(k));

                UberDebug.LogChannel("Orders", "Guest with no orders " + guestsWithoutOrders.Count());

                foreach (var id in guestsWithoutOrders)
                {
                    UberDebug.LogChannel("Orders", "Guest " + id + " has no order");
                }

                if (guestsWithoutOrders.Count() > 0)
                {
                    int randGuestId = UnityEngine.Random.Range(0, guestsWithoutOrders.Count());
                    newOrder.guestId = guestsWithoutOrders.ElementAt(randGuestId);
                }
            }
        }

        if (newOrder.guestId == 0 || GuestRoom.IsGuestCheckingOut(newOrder.guestId))
            return null;

        //Try to use predefined order first
        if (ShouldUsePredefinedOrder())
        {
            UberDebug.LogChannel("Orders", "Using predefined order");
            return UsePredefinedOrder(newOrder);
        }

        //Try to use fixed orders
        if (ShouldUseFixedOrder(newOrder.guestId))
        {
            var fixedOrder = UseFixedOrder(newOrder);
            if (fixedOrder != null)
                return fixedOrder;
        }

        // The first orders row with this guest's rarity supplies the level range and value range
        // used below.
        int guestRarity = GameConfig.Instance.guests[newOrder.guestId].GetAs<string, object, int>("guest_rarity", 0);
        // orderRow starts empty and stays empty when no orders row has this rarity, which the Any
        // check below catches.
        var orderRow = new Dictionary<string, object>();

        foreach (var x in GameConfig.Instance.orders)
        {
            if (x.Value.GetAs<string, object, int>("guest_rarity", 0) == guestRarity)
            {
                orderRow = x.Value;
                break;
            }
        }

        if (!orderRow.Any())
        {
            Debug.LogError("Unknown Rarity");
            return null;
        }

        UberDebug.LogChannel("Orders Algo", "Player level is currently " + ProgressionModel.Instance.currentLevel);

        int playerLevel = ProgressionModel.Instance.currentLevel;

        float MinPlayerLv = orderRow.GetAs<string, object, int>("min_player_lv", 0);
        float MaxPlayerLv = orderRow.GetAs<string, object, int>("max_player_lv", 0);
        float MinOrderProductValue = orderRow.GetAs<string, object, int>("min_order_product_value", 0);
        float MaxOrderProductValue = orderRow.GetAs<string, object, int>("max_order_product_value", 0);

        UberDebug.LogChannel("Orders Algo", "Min Player Lv: " + MinPlayerLv + " Max Player Lv: " + MaxPlayerLv + " Min Order Value: " + MinOrderProductValue + " Max Order Value: " + MaxOrderProductValue);

        // Sets the number of distinct products. For example, level 1 gives floor(0*2.5 + 1) = 1,
        // level 10 gives floor(3.5) = 3, and level 100 gives 6.
        int ActualProductVariation = Mathf.FloorToInt(Mathf.Log10(playerLevel) * 2.5f + 1);
        float GradientProductValue = ((float)MaxOrderProductValue - MinOrderProductValue) / (MaxPlayerLv - MinPlayerLv);
        UberDebug.LogChannel("Orders Algo", "Gradient Production Val " + GradientProductValue);
        // Straight line through (MinPlayerLv, MinOrderProductValue) and (MaxPlayerLv,
        // MaxOrderProductValue). For example, values 10 to 110 over levels 1 to 51 give a gradient
        // of 2, so level 11 gets floor(22 + 8) = 30 value points.
        int ActualProductValue = Mathf.FloorToInt(GradientProductValue * playerLevel + (MinOrderProductValue - GradientProductValue * MinPlayerLv));
        UberDebug.LogChannel("Orders Algo", "Actual product value (after flooring)" + ActualProductValue);
        UberDebug.LogChannel("Orders Algo", "Actual product variation  (after flooring)" + ActualProductVariation);

        // Organize a list of product types that fit the criteria
        var products = new List<Dictionary<string, object>>();

        foreach (var x in GameConfig.Instance.products)
        {
            // A product qualifies when its value alone fits the budget, it is not flagged with
            // omit_order_flag, and it is unlocked at the current level.
            if (x.Value.GetAs<string, object, int>("value", 0) <= ActualProductValue
                && x.Value.GetAs<string, object, int>("omit_order_flag", 0) != 1
                && x.Value.GetAs<string, object, int>("unlock_level", 0) <= ProgressionModel.Instance.currentLevel)
            {
                products.Add(x.Value);
            }
        }

        string s = string.Empty;
        foreach (var p in products)
        {
            s += " " + p.GetAs<string, object, int>("id", 0) + ":" + p.GetAs<string, object, int>("value", 0);
        }

        UberDebug.LogChannel("Orders Algo", "Found " + products.Count + " eligible products: " + s);

        // Now we need the rarity specs given the order
        var GuestRarity = GameConfig.Instance.guest_rarity[guestRarity];

        // 2. Populating this list up to the max random number generated earlier with specific conditions.
        float tolTier = 0;

        //Populate the tier percentage per product in the list by matching the tiers to its product name.
        foreach (var p in products)
        {
            // Writes the tier weight into the product rows held by GameConfig. The value therefore
            // stays on those shared rows and is overwritten by the next order built.
            float Tier = System.Convert.ToSingle(p["tier"]);
            if (Tier == 1)
            {
                p["tier_percentage"] = GuestRarity["product_tier1_percent"];
            }
            else if (Tier == 2)
            {
                p["tier_percentage"] = GuestRarity["product_tier_2_percent"];
            }
            else if (Tier == 3)
            {
                p["tier_percentage"] = GuestRarity["product_tier_3_percent"];
            }
            else if (Tier == 3.5)
            {
                p["tier_percentage"] = GuestRarity["product_tier_3_5_percent"];
            }
            else if (Tier == 4)
            {
                p["tier_percentage"] = GuestRarity["product_tier_4_percent"];
            }
            else if (Tier == 5)
            {
                p["tier_percentage"] = GuestRarity["product_tier_5_percent"];
            }

            // tolTier ends as the sum of all eligible weights, and it is the upper bound for the
            // draw below.
            tolTier += System.Convert.ToSingle(p["tier_percentage"]);

        }

        UberDebug.LogChannel("Orders Algo", "Total percentage points " + tolTier);

        // Shuffle up the list of products
        products.Shuffle();

        UberDebug.LogChannel("Orders Algo", "Shuffling eligeable products...");

        s = string.Empty;
        foreach (var p in products)
        {
            s += " " + p.GetAs<string, object, int>("id", 0) + ":" + p.GetAs<string, object, int>("value", 0) + ":" + p.GetAs<string, object, int>("tier_percentage", 0);
        }

        UberDebug.LogChannel("Orders Algo", "Eligible products list (with percentage tiers) is now " + s);

        int maxCount = ActualProductVariation;

        // 3. Picking products randomly
        var pool = new List<Dictionary<string, object>>();

        UberDebug.LogChannel("Orders Algo", "Will attempt to pick " + maxCount + " product from eligible products.");

        int idx = 0;

        // Weighted draw without replacement. Each pass draws a target below tolTier and walks the
        // shuffled list, picking the first product at which the running sum reaches the target.
        // For example, with weights 50, 30 and 20 and target 60, 50 is passed over and the 30 is
        // picked, leaving tolTier at 70.
        while (products.Any() && maxCount > 0)
        {
            float targetPercent = UnityEngine.Mathf.Floor(UnityEngine.Random.Range(1, tolTier));
            float addPercent = 0;

            UberDebug.LogChannel("Orders Algo", "Attempt " + idx + ", target percentage is " + targetPercent + " total percentage points left " + tolTier);
            foreach (var p in products)
            {
                float thisTierPercentage = System.Convert.ToSingle(p["tier_percentage"]);
                UberDebug.LogChannel("Orders Algo", "Considering product id " + p.GetAs<string, object, int>("id", 0) + ", tier percentage is " + thisTierPercentage + " cumulative percentage is " + addPercent);

                if ((thisTierPercentage + addPercent) < targetPercent)
                {
                    // We haven't met the current target.
                    addPercent += thisTierPercentage;
                    UberDebug.LogChannel("Orders Algo", "Less than target percentage. Skipped.");
                    continue;
                }

                // We reach here when we meet the criterias to pick the product.
                UberDebug.LogChannel("Orders Algo", "Picked.");
                // Removing from products is safe here only because the break leaves the foreach
                // right after it.
                products.Remove(p);
                pool.Add(p);
                // Shrinking tolTier by the picked weight keeps the next target within the weights
                // that remain.
                tolTier = tolTier - thisTierPercentage;
                maxCount--;
                break;
            }
            idx++;
        }

        UberDebug.LogChannel("Orders Algo", "Product pool contains " + pool.Count + " products after random selection by tier.");

        UberDebug.LogChannel("Orders Algo", "Picking products again, total value limit is " + ActualProductValue);

        var OrderProductPool = new List<Dictionary<string, object>>();

        int totalTokenLeft = ActualProductValue;
        int numProductsLeft = ActualProductVariation;

        // 4. Pick from the pool of products with consideration of Min and Max order product value
        for (int i = pool.Count; pool.Any() && i > 0; i--)
        {
            int poolIdx = UnityEngine.Random.Range(0, pool.Count);
            var p = pool[poolIdx];
            int productValue = p.GetAs<string, object, int>("value", 0);

            UberDebug.LogChannel("Orders Algo", "Considering product id " + p.GetAs<string, object, int>("id", 0) + " value :" + productValue);

            if (productValue <= totalTokenLeft)
            {
                totalTokenLeft -= productValue;

                UberDebug.LogChannel("Orders Algo", "Picked. Remaining value left " + totalTokenLeft);

                pool.Remove(p);
                OrderProductPool.Add(p);
                numProductsLeft--;
            }
            else
            {
                UberDebug.LogChannel("Orders Algo", "Skipped, would execeed remaining value.");
            }
        }

        s = string.Empty;
        foreach(var p in OrderProductPool)
        {
            s += " " + p.GetAs<string, object, int>("id", 0) + ":" + p.GetAs<string, object, int>("value", 0);
        }

        UberDebug.LogChannel("Orders Algo", "Picked products list is " + s);

        UberDebug.LogChannel("Orders Algo", "Generating product quantities.");
        // 5. Calculate the product quantity with this previous condition
        //sort the OrderProdPool list by descending Product Value
        var sortOP = OrderProductPool.OrderByDescending(p => p.GetAs<string, object, int>("value", 0));

        s = string.Empty;
        foreach(var k in sortOP)
        {
            s += " " + k.GetAs<string, object, int>("id", 0) + ":" + k.GetAs<string, object, int>("value", 0);
        }

        UberDebug.LogChannel("Orders Algo", "Sorted products list is now " + s);

        // loop to calculate the product quantity based on the remaining value
        totalTokenLeft = ActualProductValue;
        foreach (var p in sortOP)
        {
            int productValue = p.GetAs<string, object, int>("value", 0);

            // The quantity is drawn from 1 to floor(remaining / value). For example, a budget of
            // 30 with values 12 and 8 allows 1 or 2 of the first. If 2 are chosen, 6 remains, the
            // 8 still gets a quantity of 1 and the total drops to -2, so an order can overshoot
            // the budget by its last item.
            var MaxQuantity = totalTokenLeft / productValue;
            var rndQuantity = UnityEngine.Random.Range(1, MaxQuantity + 1);
            var totalValue = productValue * rndQuantity;

            UberDebug.LogChannel("Orders Algo", "Product id " + p.GetAs<string, object, int>("id", 0) + " value:" + productValue + " maxcount " + MaxQuantity + " rng quantity " + rndQuantity);

            newOrder.items.Add(new ItemWithQuantity<int>(p.GetAs<string, object, int>("id", 0), rndQuantity));
            totalTokenLeft = totalTokenLeft - totalValue;

            // Processing breaking here
            if (totalTokenLeft < 0)
                break;
        }

        // Gold and XP come from the items actually added, not from ActualProductValue.
        SetOrderValue(newOrder);

        newOrder.poolId = 0;
        TrackOrderHelper(newOrder);
        return newOrder;
    }

    /// <summary>
    /// Splits the summed item value into gold and XP. For example, a total of 50 with
    /// coinsValueWeight 0.6 gives gold floor(30) = 30 and XP 20, so gold plus XP equals the
    /// truncated total.
    /// </summary>
    private void SetOrderValue(Order order)
    {
        // Determine the gold / xp rewards

        // gold = value * weight and xp is the remainder

        float totalVal = 0;

        foreach (var a in order.items)
            totalVal += GameConfig.Instance.products[a.Item].GetAsFloat("value", 0) * a.Quantity;
     
        order.gold = (int)Mathf.Floor(totalVal * GameConfig.Instance.coinsValueWeight);

        order.xp = (int)(totalVal - order.gold);

        //  new algo
        if (ProgressionModel.Instance.IsAfterTutorialEndLevel())
        {
            var deviation_product_value = GameConfig.Instance.settings.GetAsFloat("deviation_product_value", 0);

            var noisee = RandomRangeF(0, deviation_product_value);

            // The integer draw is 0 or 1, which maps to a sign of -1 or +1. For example, with a
            // deviation of 0.1 and a noise of 0.05 on the plus side, a total of 50 gives gold
            // floor(0.65 * 50) = 32 and XP 18.
            var rngSign = (UnityEngine.Random.Range(0, 2) * 2 - 1) * noisee;

            UberDebug.LogChannel("Orders Algo", "Total product value " + totalVal + " Signed deviation " + rngSign);

            order.gold = (int)Mathf.Floor((GameConfig.Instance.coinsValueWeight + rngSign) * totalVal);

            order.xp = (int)(totalVal - order.gold);
        }
    }

    /// <summary>
    /// Uniform float in [min, max) from the instance's System.Random, kept separate from
    /// UnityEngine.Random.
    /// </summary>
    float RandomRangeF(float min, float max)
    {
        double range = max - (double)min;
        double sample = rng.NextDouble();
        double scaled = (sample * range) + min;
        return (float)scaled;
    }

    /// <summary>
    /// Marks the slot delivered and removes the order's items from inventory. Rewards are granted
    /// separately by OrderFulfilled.
    /// </summary>
    public void DeliverOrder(OrderSlot orderSlot)
    {
        orderSlot.isDelivered = true;
        inventory.DeductResources(orderSlot.order.items);
        OnInventoryUpdate();

        Save();

        GameTracker.TrackOrderComplete(ProgressionModel.Instance.currentLevel, orderSlot.order.guestId, (int)orderSlot.order.uniqueId, orderSlot.order.poolId, King.Core.Json.JsonMapper.ToJson(inventory.GetProductAmounts()), inventory.GetTotalNumberOfItems());
    }
    /// <summary>
    /// Grants the order's gold and XP and records it as lastCompletedOrder. Nothing here checks
    /// that DeliverOrder ran first.
    /// </summary>
    public void OrderFulfilled(OrderSlot orderSlot)
    {
        lastCompletedOrder = orderSlot.order;
        Currency.Instance.AddSoft1(orderSlot.order.gold, Currency.CoinSourceType.OrderFulfilled, true);
        ProgressionModel.Instance.AddXP(orderSlot.order.xp, ProgressionModel.XpSourceType.OrderFullfilled);
        GameTracker.TrackOrderCollect(ProgressionModel.Instance.currentLevel, lastCompletedOrder.guestId, (int)lastCompletedOrder.uniqueId, orderSlot.order.poolId, lastCompletedOrder.xp, lastCompletedOrder.gold);
    }

    /// <summary>
    /// The refresh flag picks which tracking event is sent and is passed on as useGuestId. A
    /// refresh keeps the same guest, while a plain delete may move the new order to another guest
    /// without one. Tracking runs first, because the old order is replaced afterwards.
    /// </summary>
    public void DeleteOrder(OrderSlot orderSlot, bool refresh = true)
    {
        if (refresh)
            GameTracker.TrackOrderRefresh(ProgressionModel.Instance.currentLevel, orderSlot.order.guestId, (int)orderSlot.order.uniqueId, orderSlot.order.poolId);
        else
            GameTracker.TrackOrderDelete(ProgressionModel.Instance.currentLevel, orderSlot.order.guestId, (int)orderSlot.order.uniqueId, orderSlot.order.poolId);


        orderSlot.order = CreateSlotOrder(orderSlot.order.guestId, refresh);
        orderSlot.isDelivered = false;
        // When no replacement order can be built, the slot leaves the list instead of staying with
        // a null order.
        if (orderSlot.order == null)
            orderSlots.Remove(orderSlot);

        Save();

        OnInventoryUpdate();
    }


    public static void Save()
    {
        // Persists the slot list and the predefined counter together through the shared Instance.
        OrderManagerModelSerializationProxyContainer modelSerializationProxy = new OrderManagerModelSerializationProxyContainer(Instance.orderSlots, Instance.predefinedOrderUsed);
        PlayerDataManager.instance.Save(ORDER_MANAGER_MODEL_FILE_NAME, modelSerializationProxy);
    }


    /// <summary>
    /// Appends the loaded slots to Instance.orderSlots and restores the predefined counter. The
    /// timer length is recomputed from the guest's current rarity config rather than taken from
    /// saved data.
    /// </summary>
    public static void Load()
    {
        OrderManagerModelSerializationProxyContainer modelSerializationProxy = new OrderManagerModelSerializationProxyContainer();
        Persister.Load(ORDER_MANAGER_MODEL_FILE_NAME, modelSerializationProxy);

        Instance.predefinedOrderUsed = modelSerializationProxy.ordersUsed;

        if (modelSerializationProxy.orderSlots.Count > 0)
        {
            foreach (var s in modelSerializationProxy.orderSlots)
            {
                OrderSlot orderSlot = s.Value;
                int orderRarity = GameConfig.Instance.guests[orderSlot.order.guestId].GetAs<string, object, int>("guest_rarity", 0);
                int respawnTime = GameConfig.Instance.guest_rarity[orderRarity].GetAs<string, object, int>("order_respawn_time", 0);

                orderSlot.timerLengthSec = respawnTime;

                float timeLeft = orderSlot.deletionTimer.timeLeft;
                // Only a timer with time left is restarted, using that remaining time. Expired
                // timers are kept as loaded.
                if (timeLeft > 0)
                {
                    orderSlot.deletionTimer.BeginCountdown(timeLeft);
                }

                Instance.orderSlots.Add(orderSlot);
            }
        }

        // Used only to raise OnUpdate, so listeners redraw with the loaded slots.
        Instance.OnInventoryUpdate();
    }
    public void BypassPredefinedOrders()
    {
        Debug.Log("Bypassing tutorial pre-defind orders");
        // Moving the counter to the table size makes ShouldUsePredefinedOrder false at any level,
        // and the new value is saved.
        predefinedOrderUsed = GameConfig.Instance.predefined_orders.Count;
        Save();
    }

}
