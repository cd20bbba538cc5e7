/*
 * Marks a UI object as a drop target for a slot index. Callers report a drag, drop or exit through
 * Hit, which raises OnHit with the product type, and an error status set by a caller stays until
 * Reset clears it to NoError.
 */
using System;
using UnityEngine;

public class SlotDragTarget : MonoBehaviour
{
    public enum DropType
    {
        ReleaseToDrop,
        DragOverDrop,

        Max
    }

    public enum ErrorStatus
    {
        NoError,
        NotEnoughResources,
        SlotOccupied,

        Max
    }

    public enum State
    {
        Drop,
        Drag,
        Exit,

        Max
    }

    public event Action<SlotDragTarget, int, State> OnHit = delegate { };

    [SerializeField] int m_SlotIndex;
    [SerializeField] DropType m_DropType;

    public SlotDragTarget.ErrorStatus errorStatus { get; private set; }
    public int slotIndex
    {
        get { return m_SlotIndex; }
    }
    public DropType dropType
    {
        get { return m_DropType; }
    }

    public void Hit(int productTypeId, State state = State.Drop)
    {
        OnHit(this, productTypeId, state);
    }

    public void SetErrorStatus(ErrorStatus errorStatus)
    {
        this.errorStatus = errorStatus;
    }

    /// <summary>
    /// Because it is named Reset, Unity also calls this when the component is reset in the editor.
    /// </summary>
    public void Reset()
    {
        errorStatus = ErrorStatus.NoError;
    }

    public void SetSlotIndex(int slotIndex)
    {
        m_SlotIndex = slotIndex;
    }
}
