/*
 * Logs a debug message when the mouse is pressed on, or dragged from, this object's collider.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ShopProductTouchController : MonoBehaviour {
    public ShopProductTouchController() {}
    
    void Start()
    {
    }

    void Update()
    {
        
    }

    private void OnMouseDown() {
        Debug.Log("Mouse down");
    }

    private void OnMouseDrag() {
        Debug.Log("Mouse drag");
    }
}
