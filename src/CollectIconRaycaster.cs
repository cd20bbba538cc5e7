/*
 * A GraphicRaycaster whose sort order priority comes from a public field that defaults to 1.
 */
using UnityEngine.UI;

public class CollectIconRaycaster : GraphicRaycaster
{
    public int overrideSortOrder = 1;

    public override int sortOrderPriority {
        get { return overrideSortOrder; }
    }
}
