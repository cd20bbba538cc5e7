using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialPropBoxesController : MonoBehaviour {
    #region Constants

    /// <summary>
    /// Animation event id raised by the open clip at the moment a decoration should fly out.
    /// </summary>
    const int OPEN_TRIGGER_EVENT_ID = 1;

    #endregion

    #region Inspector

    [SerializeField] Animator[] m_PropBoxAnimators;
    /// <summary>
    /// When set and enabled, every box tap is redirected to this collider, so the first open always
    /// happens here.
    /// </summary>
    [SerializeField]
    Collider m_FirstBoxCollider;

    #endregion

    #region Variables

    Coroutine m_DropBoxesCoroutine;
    Camera m_RoomCamera;
    RoomUIController m_RoomUIController;
    List<DecoStaticData> m_DecoList;

    #endregion

    #region Unity

    void OnEnable() {
        Lean.LeanTouch.OnFingerTap += HandleFingerTap;
    }

    void OnDisable() {
        Lean.LeanTouch.OnFingerTap -= HandleFingerTap;
        if (null != m_DropBoxesCoroutine) {
            StopCoroutine(m_DropBoxesCoroutine);
            m_DropBoxesCoroutine = null;
        }
    }

    void Start() {
        m_RoomCamera = HotelTouchManager.Instance.roomZoomCamera;
        // We get the first X decorations.
        var playerLevel = ProgressionModel.Instance.currentLevel;
        // One decoration per box. If fewer tutorial decorations exist than boxes, the extra boxes
        // give nothing.
        m_DecoList = DecoStaticData.GetDecoListForPlayerLevel(playerLevel)
            .Where(x => x.isInTutorialBox)
            .Take(m_PropBoxAnimators.Length)
            .ToList();

        // Get our room controller.
        m_RoomUIController = transform.parent.GetComponentInChildren<RoomUIController>();
    }

    #endregion

    #region Private

    void SetBoxCollidersEnabled(bool value) {
        for (int i = 0, icount = m_PropBoxAnimators.Length; i < icount; ++i) {
            var collider = m_PropBoxAnimators[i].GetComponentInChildren<Collider>();
            if (null == collider) { continue; }
            collider.enabled = value;
        }
    }

    #endregion

    #region Events

    public void Drop() {
        // Only one drop.
        if (null != m_DropBoxesCoroutine) { return; }
        // We disable the boxes colliders - we want to enable it only after the
        // last box has fallen.
        SetBoxCollidersEnabled(false);
        m_DropBoxesCoroutine = StartCoroutine(DropBoxesCoroutine());
    }

    #endregion

    #region Handlers

    IEnumerator DropBoxesCoroutine() {
        // We enable the animators and make sure they are frozen.
        var boxCount = m_PropBoxAnimators.Length;
        for (int i = 0; boxCount > i; ++i) {
            // Speed 0 holds each animator still until its turn.
            m_PropBoxAnimators[i].speed = 0.0f;
            m_PropBoxAnimators[i].enabled = true;
        }
        // We give one frame for them to get positioned.
        yield return null;
        // Then we fire one by one using some timer, adding a sound "furniture placed".
        int k = 0;
        while (boxCount > k) {
            m_PropBoxAnimators[k].speed = 1.0f;
            m_PropBoxAnimators[k].Play("prop_box_intro", 0, 0f);
            // Enable graphics.
            var renderer = m_PropBoxAnimators[k].GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer) { renderer.enabled = true; }
            // Boxes start 0.2 s apart. With 3 boxes, the last starts at 0.4 s, the dropped event
            // fires at 0.85 s and taps are enabled at 1.35 s.
            yield return new WaitForSeconds(0.2f);
            SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.FURNITURE_PLACED);
            ++k;
        }

        // There we (the last box).
        yield return new WaitForSeconds(0.25f);
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.FIRST_DECO_BOXES_DROPPED);
        yield return new WaitForSeconds(0.5f);
        SetBoxCollidersEnabled(true);
    }

    void HandleFingerTap(Lean.LeanFinger finger) {
        if (null == m_RoomCamera) { return; }
        // Taps that began over UI are ignored, and only colliders on the "prop_box" layer are hit.
        if (finger.StartedOverGui) { return; }
        RaycastHit hit;
        var ray = finger.GetRay(m_RoomCamera);
        if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask("prop_box"))) { return; }
        var propCollider = hit.collider;
        // If our strict collider ("collider that opens the boxes") is there and enabled, make it the default behaviour.
        if ((null != m_FirstBoxCollider) && m_FirstBoxCollider.enabled && (propCollider != m_FirstBoxCollider)) {
            propCollider = m_FirstBoxCollider;
        }
        // We just kick some animation - we are cool.
        var animator = propCollider.GetComponentInParent<Animator>();
        if (null == animator) { return; }
        var animEvents = animator.GetComponent<AnimEventsController>();
        if (null == animEvents) { return; }
        // The open event from this box's animator will deliver a decoration.
        animEvents.OnEventTriggered += HandleAnimEventsController_OnEventTriggered;
        // Disable myself.
        propCollider.enabled = false;
        animator.Play("prop_box_open");
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.FIRST_DECO_BOXES_TOUCHED);
    }

    void HandleAnimEventsController_OnEventTriggered(AnimEventsController sender, int eventId) {
        // Guard.
        if (null == m_DecoList || 0 == m_DecoList.Count) { return; }
        if (null == m_RoomCamera) { return; }
        if (null == m_RoomUIController) { return; }
        // Check the event id.
        if (eventId == OPEN_TRIGGER_EVENT_ID) {
            // Take the first deco from the list.
            var decoData = m_DecoList[0];
            // The decoration is removed before the widget and sprite checks, so it is used up even
            // if it never flies.
            m_DecoList.RemoveAt(0);
            // Take the appropriate widget from the inventory.
            var widget = m_RoomUIController.decoInventoryMenu.FindWidgetWithDecoTypeId(decoData.typeId);
            if (null == widget) { return; }
            // Load the deco sprite.
            var sprite = Resources.Load<Sprite>(decoData.iconName);
            if (null == sprite) { return; }
            // Animate them flying in from the chest.
            var screenPos = m_RoomCamera.WorldToScreenPoint(sender.transform.position + Vector3.up * 1.5f);
            // The inventory gains the item and bumps only when the flying animation reports back.
            RewardCollectionEffect.Instance.AnimateDecoReturnToInventory(sprite, 1.5f, screenPos, widget.transform, (int amount) => {
                HandleBumpWidget(widget);
            });
        }
    }

    void HandleBumpWidget(DecoInventoryItemWidget widget) {
        // Add it to the inventory.
        DecoInventory.Instance.AddDeco(widget.staticData.typeId, 1, false);
        // Bump the widget.
        widget.TweenPunch();
        // Check if we are at the end of the list. If so, disable the tutorial.
        if (0 == m_DecoList.Count) {
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.FIRST_DECO_BOXES_OPENED);
        }
        // Track analytics.
        GameTracker.TrackFunnel("UnlockDeco1", 3, "Tap box " + widget.staticData.prefabName, 0, true);
    }

    #endregion
}
