namespace ValleMex.Unity
{
    /// <summary>
    /// An analytics event: its id and its parameters in order.
    /// </summary>
    public interface IEventType
    {
        long Id { get; }

        object[] ToArray();
    }
}
