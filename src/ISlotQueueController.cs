/// <summary>
/// What a slot's widgets ask of the queue controller above them (found with GetComponentInParent).
/// </summary>
public interface ISlotQueueController
{
    /// <summary> False while collecting and speeding up are not allowed (tutorial). </summary>
    bool collectEnabled { get; }
}
