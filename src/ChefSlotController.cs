/*
 * Drives the display of one slot in a queued chef station. As the base slot enters Empty, Working
 * or Completed, it swaps between an item icon and a drag-here prompt and shows or hides the
 * progress display. Refresh shows the one unlock-state group whose array index matches the slot's
 * unlock state, and hides the whole slot for Max or Invalid. The queue controller calls the public
 * setters to preview dragged items, mark the next free slot and show the waiting label.
 */
using UnityEngine;
using UnityEngine.UI;

using Com.Zenmetor.Minigames;

using TMPro;

public class ChefSlotController : SlotController {
    [SerializeField]
    Image m_ItemImage = null;
    [SerializeField]
    Image m_DragHereImage = null;
    [SerializeField]
    TMP_Text m_WaitingText = null;

    /// <summary>
    /// Indexed by the integer value of UnlockState, so the array order must follow the enum; null
    /// entries are skipped by Refresh.
    /// </summary>
    [SerializeField]
    GameObject [] m_UnlockStateGroups = new GameObject[3];

    public override void Initialize(ISlot slot, ResourceIconsManager collectIconsManager, UnlockState unlockState) {
        base.Initialize(slot, collectIconsManager, unlockState);
    }

    public void SetDragHereTextEnabled(bool value) {
        m_DragHereImage.gameObject.SetActive(value);
    }

    public void SetWaitingTextEnabled(bool value) {
        // The label text is rewritten on every call, whether the label is being shown or hidden.
        m_WaitingText.gameObject.SetActive(value);
        m_WaitingText.text = "waiting..";
    }

    public void SetItemImageWithProductTypeId(int productTypeId, float opacity = 1.0f) {
        m_ItemImage.sprite = (Sprite)GameConfig.Instance.products[productTypeId]["icon"];
        m_ItemImage.color = m_ItemImage.color.WithAlpha(opacity);
    }

    public void SetItemImageEnabled(bool value) {
        // The item icon and the drag-here prompt are kept mutually exclusive here, though
        // SetDragHereTextEnabled can still toggle the prompt on its own afterwards.
        m_ItemImage.gameObject.SetActive(value);
        m_DragHereImage.gameObject.SetActive(!value);
    }

    protected override void OnEnterState(State state) {
        base.OnEnterState(state);

        switch(state) {
            case State.Empty:
                progressController.Show(false);
                SetItemImageEnabled(false);
                break;

            case State.Completed:
                progressController.Show(false);
                SetItemImageEnabled(false);
                break;

            case State.Working:
                if (slot.productData != null) {
                    SetItemImageWithProductTypeId(slot.productData.ProductId);
                    SetItemImageEnabled(true);

                    // Progress is started only when the timer is running and the progress
                    // controller is not already tracking this product, so re-entering Working does
                    // not restart it.
                    if (slot.productData.Timer.isRunning) {
                        if (progressController.product != slot.productData) {
                            progressController.StartProduct(slot.productData);
                        }
                        progressController.Show(true);
                    }
                }
                break;

            default:
                SetItemImageEnabled(false);
                Debug.LogWarning("Invalid state = " + state);
                break;
        }
    }

    public override void Refresh() {
        base.Refresh();

        var unlockStateIndex = (int)unlockState;
        for (int unlockIndex = m_UnlockStateGroups.Length, index = 0; unlockIndex > index; ++index) {
            if (null == m_UnlockStateGroups[index]) {
                continue;
            }

            // Example: if unlockState casts to 2, only m_UnlockStateGroups[2] is activated; a
            // state value past the array length leaves every group hidden.
            var show = unlockStateIndex == index;
            m_UnlockStateGroups[index].gameObject.SetActive(show);
        }

        switch (unlockState) {
            case UnlockState.Unlocked:
            case UnlockState.LockedByLevel:
            case UnlockState.CanUpgrade:
                gameObject.SetActive(true);
                break;
            case UnlockState.Max:
            case UnlockState.Invalid:
            default:
                gameObject.SetActive(false);
                break;
        }
    }
}
