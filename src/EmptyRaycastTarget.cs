using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Invisible graphic that still receives raycasts, for catching touches without drawing anything.
/// </summary>
public class EmptyRaycastTarget : Graphic
{
    // Graphics with no color and alpha won't bother to raycast
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Leaves the mesh empty so nothing is rendered.
        vh.Clear();
    }
}
