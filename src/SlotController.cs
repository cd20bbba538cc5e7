/*
 * Drives the view of one slot. Refresh reads the slot's product and picks Empty, Completed or
 * Working, and the state setter runs the exit and enter hooks only when the state actually
 * changes, so the progress bar, ready UI and collect button are updated once per transition and
 * the matching event fires. Initialize must run first, since it sets the slot, finds the queue
 * controller among the parents and prepares the collect items, the progress controller and the
 * unlock labels. Button handlers forward clicks to the zoomed collect item or raise the selection
 * and upgrade events.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class SlotController : MonoBehaviour
{
    public enum UnlockState
    {
        Unlocked,
        LockedByLevel,
        // The same state, as MillSlotQueueController names it (a slot on a page not yet unlocked).
        Locked = LockedByLevel,
        CanUpgrade,

        Max,
        Invalid
    }

    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check.
    /// </summary>
    public event Action<SlotController> OnSelected = delegate { };
    public event Action<SlotController> OnUpgraded = delegate { };
    public event Action<SlotController> OnEmpty = delegate { };
    public event Action<SlotController> OnWorkStarted = delegate { };
    public event Action<SlotController> OnCompleted = delegate { };

    public enum State
    {
        Empty,
        Working,
        Completed,

        Max,
        Invalid
    }

    [SerializeField] SlotProgressController m_SlotProgressController;
    [SerializeField] SlotCollectController m_SlotCollectItem;
    [SerializeField] SlotCollectController m_SlotCollectItemZoomed;
    [SerializeField] Transform m_CollectAnchorTransform;
    [SerializeField] Button m_CollectButton;
    [SerializeField] TMP_Text m_ReadyText;
    [SerializeField] Image m_ReadyImage;
    [SerializeField] GameObject m_ReadyFx;
    [SerializeField] TMP_Text m_UnlockLevelText;
    [SerializeField] TMP_Text m_UnlockCostText;

    /// <summary>
    /// Both fields start as Invalid, so the first assignment of any real value passes the equality
    /// check and takes effect.
    /// </summary>
    State m_State = State.Invalid;
    UnlockState m_UnlockState = UnlockState.Invalid;

    ISlotQueueController m_SlotQueueController;

    #region PROPERTIES
    public State state
    {
        get { return m_State; }
        private set
        {
            // Setting the current state again does nothing, so the hooks and events fire only on
            // real changes.
            if (value == m_State)
                return;
            OnExitState(m_State);
            m_State = value;
            OnEnterState(m_State);
        }
    }

    public bool isWorking
    {
        get { return State.Working == state; }
    }

    public UnlockState unlockState
    {
        get { return m_UnlockState; }
        set
        {
            if (value == m_UnlockState)
                return;
            m_UnlockState = value;
            // Any change re-derives the work state from the slot.
            Refresh();
        }
    }


    public Image ReadyImage
    {
        get { return m_ReadyImage; }
    }
    #endregion

    #region 
    public ISlot slot { get; private set; }

    public SlotProgressController progressController
    {
        get { return m_SlotProgressController; }
    }

    public Transform collectAnchorTransform
    {
        get { return m_CollectAnchorTransform; }
    }

    public SlotCollectController collectController
    {
        get { return m_SlotCollectItem; }
    }

    public SlotCollectController collectControllerZoomed
    {
        get { return m_SlotCollectItemZoomed; }
    }
    #endregion

    public virtual void Initialize(ISlot slot, ResourceIconsManager collectIconsManager, UnlockState unlockState)
    {
        this.slot = slot;
        // Assigned after slot because a changed value triggers Refresh, which reads the slot.
        this.unlockState = unlockState;

        // Searched for on this object and its parents; if none is found it stays null, which the
        // speedup click treats as collecting not allowed.
        m_SlotQueueController = GetComponentInParent<ISlotQueueController>();

        if (m_SlotCollectItem)
        {
            // Both collect items start with no product; SetCollectController fills them in later.
            m_SlotCollectItem.Initialize(null, m_CollectAnchorTransform);
            collectIconsManager.AddCollectItem(m_SlotCollectItem);
        }
        if (m_SlotCollectItemZoomed)
        {
            m_SlotCollectItemZoomed.Initialize(null, m_CollectAnchorTransform);

            // The zoomed item bobs 50 units up and back once per second forever, and Goto jumps to
            // a random point in that first second so several slots do not move in step.
            var position = m_SlotCollectItemZoomed.transform.localPosition + Vector3.up * 50f;

            // idle animation

            m_SlotCollectItemZoomed.transform.DOLocalMove(position, 1f)
                                            .SetEase(Ease.InOutSine)
                                            .SetLoops(-1, LoopType.Yoyo)
                                            .Goto(UnityEngine.Random.value, true);
        }

        if (m_SlotProgressController)
        {
            m_SlotProgressController.Initialize(m_SlotQueueController);
        }

        if (m_UnlockLevelText)
        {
            string unlockLevelTextFormat = "Level {0}";
            // For example, an unlockLevel of 5 shows "Level 5".
            m_UnlockLevelText.text = string.Format(unlockLevelTextFormat, this.slot.unlockLevel.ToString());
        }
        if (m_UnlockCostText)
        {
            m_UnlockCostText.text = this.slot.unlockCost.ToString();
        }
    }

    public void SetCollectController(Refinement product, Transform worldAnchorTransform)
    {
        if (m_SlotCollectItem)
        {
            m_SlotCollectItem.Initialize(product, worldAnchorTransform);
        }
        if (m_SlotCollectItemZoomed)
        {
            m_SlotCollectItemZoomed.Initialize(product, worldAnchorTransform);
        }
    }

    public bool IsCollectControllerEmpty()
    {
        return m_SlotCollectItem.isEmpty;
    }

    public SlotCollectController GetCollectControllerForSpeedup()
    {
        // Prefers the zoomed item and falls back to the regular one when no zoomed item is
        // assigned.
        return m_SlotCollectItemZoomed ?? m_SlotCollectItem;
    }

    protected virtual void OnExitState(State state)
    {
    }

    protected virtual void OnEnterState(State state)
    {
        switch (state)
        {
            case State.Empty:
                m_SlotProgressController.Clear();
                SetReadyUI(false);
                if (m_CollectButton)
                    m_CollectButton.gameObject.SetActive(false);
                OnEmpty(this);
                break;
            case State.Completed:
                m_SlotProgressController.Clear();
                SetReadyUI(true);
                if (m_CollectButton)
                    m_CollectButton.gameObject.SetActive(true);
                OnCompleted(this);
                break;
            case State.Working:
                // The progress controller restarts only when the product differs from the one it
                // already tracks, so re-entering Working for the same product keeps its bar.
                if (slot.productData != m_SlotProgressController.product)
                    m_SlotProgressController.StartProduct(slot.productData);
                SetReadyUI(false);
                if (m_CollectButton)
                    m_CollectButton.gameObject.SetActive(false);
                OnWorkStarted(this);
                break;
            default:
                Debug.LogWarning("Invalid state = " + state);
                break;
        }
    }

    public void InvalidateState()
    {
        // Writes the field directly and skips the exit hook, so the next Refresh enters its state
        // again even if it matches the previous one, rerunning the UI updates and events.
        m_State = State.Invalid;
    }

    public virtual void Refresh()
    {
        if (slot.isEmpty)
            state = State.Empty;
        else
    if (slot.productData.isCompleted)
            state = State.Completed;
        else
            state = State.Working;
    }

    /// <summary>
    /// Used by unlock menu animation to hide UI while in transition.
    /// </summary>
    public void SetEmptyState()
    {
        state = State.Empty;
    }

    public void Clear()
    {
        // Removing the product makes the slot empty, so the Refresh that follows moves to Empty
        // and raises OnEmpty.
        slot.productData = null;
        Refresh();
    }

    public void HandleCollectButtonClick()
    {
        // Clicks on locked or empty slots are ignored.
        if (!slot.isUnlocked || slot.isEmpty)
            return;

        // With a zoomed collect item the click collects through it; otherwise it is treated as a
        // selection.
        if (collectControllerZoomed)
            collectControllerZoomed.Collect();
        else
            Click();
    }

    public void HandleUpgradeButtonClick()
    {
        OnUpgraded(this);
    }

    public virtual void Click()
    {
        OnSelected(this);
    }

    private void SetReadyUI(bool active)
    {
        if (m_ReadyText)
            m_ReadyText.gameObject.SetActive(active);
        if (m_ReadyImage)
            m_ReadyImage.gameObject.SetActive(active);
        if (m_ReadyFx)
            m_ReadyFx.SetActive(active);
    }
}
