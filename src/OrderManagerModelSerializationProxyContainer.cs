/*
 * Flat serializable snapshot of the order slots and the count of orders used, for persistence.
 */
using System.Collections.Generic;

public class OrderManagerModelSerializationProxyContainer
{
    [Persister.CloudSerialized]
    public int ordersUsed;

    [Persister.CloudSerialized]
    public Dictionary<int, OrderSlot> orderSlots = new Dictionary<int, OrderSlot>();

    public OrderManagerModelSerializationProxyContainer()
    {

    }

    public OrderManagerModelSerializationProxyContainer(List<OrderSlot> slots, int ordersUsed)
    {

        this.ordersUsed = ordersUsed;

        foreach(OrderSlot slot in slots)
        {
            // Keys become 0, 1, 2 in list order, since Count is read before each Add.
            orderSlots.Add(orderSlots.Count, slot);
        }
    }

}
