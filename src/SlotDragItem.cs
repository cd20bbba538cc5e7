/*
 * Declares empty Start and Update callbacks, so the component adds no behavior.
 */
using UnityEngine;

public class SlotDragItem : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
