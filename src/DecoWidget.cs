/*
 * Abstract base for decoration widgets that holds a state and static data; subclasses draw
 * themselves in Refresh, which runs on each state assignment.
 */
using UnityEngine;

public abstract class DecoWidget : MonoBehaviour
{
    public enum State
    {
        Locked,
        StillMystery,
        Unlocked,
        Max
    }

    private State m_State;
    private DecoStaticData m_StaticData = DecoStaticData.Empty;

    public abstract void Refresh();

    public State state
    {
        get
        {
            return m_State;
        }
        // Refresh runs on every assignment, even when the value equals the current state.
        set
        {
            m_State = value;
            Refresh();
        }
    }

    public DecoStaticData staticData
    {
        get
        {
            // Never returns null: a null value stored through the setter reads back as
            // DecoStaticData.Empty.
            return ((null != m_StaticData) ? m_StaticData : DecoStaticData.Empty);
        }
        protected set
        {
            m_StaticData = value;
        }
    }

    public bool IsUnlocked
    {
        get
        {
            // StillMystery does not count as unlocked.
            return State.Unlocked == m_State;
        }
    }
}
