/*
 * Overrides HotelTouchManager's finger, tap, swipe, drag and pinch handlers plus Update and
 * TouchLateUpdate with empty bodies, so this variant reacts to none of that input and does no
 * per-frame work of its own.
 */
using Lean;
using UnityEngine;

public class NPCHotelTouchManager : HotelTouchManager
{
    public override void OnFingerDown(LeanFinger finger)
    {
    }

    public override void OnFingerUp(LeanFinger finger)
    {
    }

    public override void OnMultiTap(int fingers)
    {
    }

    public override void OnSoloDrag(Vector2 delta)
    {
    }

    public override void OnMultiDrag(Vector2 delta)
    {
    }

    public override void OnPinch(float pinchScale)
    {
    }

    public override void OnFingerTap(LeanFinger finger)
    {
    }

    public override void OnFingerSwipe(LeanFinger finger)
    {
    }

    protected override void Update()
    {
    }

    public override void TouchLateUpdate()
    {
    }
}
