namespace King.Core.Memory
{
    using UnityEngine.EventSystems;

    /// <summary>
    /// A pooled item that puts itself back to its initial state when returned to its pool.
    /// </summary>
    public interface IResetable : IEventSystemHandler
    {
        void Reset();
    }
}
