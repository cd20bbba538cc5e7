/*
 * Extends the UI Button so that entering the Disabled selection state turns on the required
 * ElementMaterialGroup, graying its graphics, and any other state turns it off.
 */
using UnityEngine.UI;

[UnityEngine.RequireComponent(typeof(ElementMaterialGroup))]
public class ButtonWidget : Button
{
    private ElementMaterialGroup m_ElementMaterialGroup;


    public ElementMaterialGroup elementMaterialGroup {
        // Looked up on first use and cached.
        get { return m_ElementMaterialGroup ?? (m_ElementMaterialGroup = GetComponent<ElementMaterialGroup>()); }
    }

    public bool grayedOut {
        get { return elementMaterialGroup.enabled; }
        set { elementMaterialGroup.enabled = value; }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);

        bool grayedOut = state == SelectionState.Disabled;

        // Skips the write when nothing changed, because toggling enabled runs the group's material
        // swap.
        if (grayedOut == this.grayedOut) { return; }

        this.grayedOut = grayedOut;
    }
}
