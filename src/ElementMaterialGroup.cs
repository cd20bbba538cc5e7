/*
 * While enabled, assigns one material to a set of UI graphics, and clears them back to null when
 * disabled; this also runs in edit mode.
 */
using CollectionExtensions;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ElementMaterialGroup : MonoBehaviour
{
    [SerializeField]
    private bool m_FindElementsInChildren = true;
    [SerializeField]
    private Graphic[] m_Elements;
    [SerializeField]
    private Material m_Material;


    private void FindElements()
    {
        m_Elements = GetComponentsInChildren<Graphic>(true);
    }

    private bool IsElementsEmpty()
    {
        return null == m_Elements || 0 == m_Elements.Length;
    }

    private void OnEnable()
    {
        // Children, inactive ones included, are gathered only when no elements are set; a filled
        // array is kept as it is.
        if (IsElementsEmpty() && m_FindElementsInChildren) {
            FindElements();
        }

        m_Elements.ForeachNoAlloc((e) => e.material = m_Material);
    }

    private void OnDisable()
    {
        m_Elements.ForeachNoAlloc((e) => e.material = null);
    }
}
