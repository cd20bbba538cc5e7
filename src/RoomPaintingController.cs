/*
 * A component with a Paint entry point that takes a screen-space position.
 */
using UnityEngine;




public class RoomPaintingController : MonoBehaviour {
    


    public void Paint(Vector2 screenPos)
    {
    }





}
