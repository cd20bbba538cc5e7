namespace ValleMex.Unity
{
    /// <summary>
    /// Subtype of GraphMessageEvent.
    /// </summary>
    public enum MessageEventType
    {
        Received,
        Consumed
    }

    /// <summary>
    /// Subtype of PurchaseEvent.
    /// </summary>
    public enum PurchaseEventType
    {
        StatusUpdated,
        Complete
    }
}
