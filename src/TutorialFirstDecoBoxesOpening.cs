/*
 * Runs one of three steps of a tutorial about opening decoration boxes in a chosen room. Start
 * picks the step from m_State. Each step finds the room through the TutorialTransitionTarget whose
 * targetName matches m_TargetRoomId, then adjusts that room's UI. The drop step hides most of the
 * room UI and spawns the box group under the room. The open step shows only the deco inventory
 * menu, with dragging off. The completed step turns guest info and dragging back on.
 */
using System.Linq;
using UnityEngine;

public class TutorialFirstDecoBoxesOpening : MonoBehaviour {
    #region Enums

    public enum State {
        DropBoxes,
        OpenBoxes,
        Completed,
    }

    #endregion

    #region Inspector

    [SerializeField] State m_State;
    /// <summary>
    /// This is compared with TutorialTransitionTarget.targetName. If nothing matches, each step
    /// logs a warning and does nothing.
    /// </summary>
    [SerializeField] string m_TargetRoomId;

    #endregion

    #region Unity

    void Start() {
        switch (m_State) {
            case State.DropBoxes: HandleDropBoxes(); break;
            case State.OpenBoxes: HandleOpenBoxes(); break;
            case State.Completed: HandleCompleted(); break;
            default: break;
        }
    }

    #endregion

    #region Handlers

    void HandleDropBoxes() {
        var roomController = FindTargetRoom();
        if (null == roomController) { return; }

        // Disable the room UI.
        var roomUiController = roomController.roomTransform.GetComponentInChildren<RoomUIController>();
        if (roomUiController) {
            roomUiController.Show(false);
            roomUiController.SetWidgetEnabled<DecoInventoryCounterWidget>(false);
            roomUiController.SetWidgetEnabled<DecoInventoryMenuWidget>(false);
            roomUiController.SetWidgetEnabled<GuestRoomInfoWidget>(false);
            // Hide all we can from it.
            var flags = DecoInventoryMenuWidget.HideFlags.Tabs | DecoInventoryMenuWidget.HideFlags.LockedItems | DecoInventoryMenuWidget.HideFlags.PriceTags;
            roomUiController.decoInventoryMenu.SetHideFlags(flags);
            // Dragging from inventory stays off through the open step and is turned back on only
            // in HandleCompleted.
            roomUiController.decoInventoryMenu.canDragFromInventory = false;
        }

        // Drop the boxes - load the prefab.
        var prefabName = "prop_box_group";
        var groupPrefab = Resources.Load<TutorialPropBoxesController>(prefabName);
        if (null == groupPrefab) {
            Debug.LogWarning("Missing prefab = " + prefabName);
            return;
        }
        // Duplicate it with parent = room, so it falls off every time we enter the room.
        var boxesController = Object.Instantiate<TutorialPropBoxesController>(groupPrefab);
        boxesController.transform.SetParent(roomController.roomTransform);
        // SetParent keeps the world position by default, so the prefab's local values are copied
        // afterwards. This places the group at the prefab's offset relative to the room.
        boxesController.transform.localPosition = groupPrefab.transform.localPosition;
        boxesController.transform.localRotation = groupPrefab.transform.localRotation;
        boxesController.transform.localScale = groupPrefab.transform.localScale;
        // Falling.
        boxesController.Drop();
    }

    void HandleOpenBoxes() {
        var roomController = FindTargetRoom();
        if (null == roomController) { return; }

        // Enable only the Deco Menu - we don't want to open it automatically,
        var roomUiController = roomController.roomTransform.GetComponentInChildren<RoomUIController>();
        if (roomUiController) {
            // Restore some basic functionality, as we don't want to accidentally click the guest flipcards.
            roomUiController.SetWidgetEnabled<DecoInventoryMenuWidget>(true);
            roomUiController.Show(true);
            // The menu becomes visible, but items still cannot be dragged out during this step.
            roomUiController.decoInventoryMenu.canDragFromInventory = false;
        }
    }

    void HandleCompleted() {
        var roomController = FindTargetRoom();
        if (null == roomController) { return; }

        // Enable the room UI.
        var roomUiController = roomController.roomTransform.GetComponentInChildren<RoomUIController>();
        // This step needs the UI controller and stops without it.
        if (null == roomUiController) { return; }
        roomUiController.SetWidgetEnabled<GuestRoomInfoWidget>(true);
        roomUiController.decoInventoryMenu.canDragFromInventory = true;
    }

    #endregion

    #region Private

    IRoomController FindTargetRoom() {
        // FindObjectsOfType returns only active objects. If several targets share the name, the
        // first one returned is used.
        var transitionTarget = FindObjectsOfType<TutorialTransitionTarget>()
            .Where(x => m_TargetRoomId == x.targetName)
            .FirstOrDefault();
        if (null == transitionTarget) {
            Debug.LogWarning("Invalid room id = " + m_TargetRoomId);
            return (null);
        }
        var room = transitionTarget.GetComponent<IRoomController>();
        return (room);
    }

    #endregion
}
