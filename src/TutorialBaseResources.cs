/*
 * Runs one step of a tutorial about queuing and collecting products at a base station, with the
 * step set by m_State in the inspector. Start finds the VillageManager on the current hotel room
 * and sets its slot queue's collect and start-product permissions for that step. Tutorial events
 * explain taps the step blocks. In the collect step the component also listens to the slot queue,
 * so the pointer moves to the next working or completed product after each one. OnDisable removes
 * both subscriptions.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(TutorialShowPointer))]
public class TutorialBaseResources : MonoBehaviour {
    #region Enums

    public enum State {
        QueueProducts1,
        CollectProducts1,
        QueueProducts2,
        WaitProducts,
        Completed,
    }

    #endregion

    #region Inspector

    /// <summary>
    /// Nothing in this component changes the state at run time, so each instance handles one step.
    /// </summary>
    [SerializeField] State m_State;

    #endregion

    #region Variables

    TutorialShowPointer m_ShowPointer;
    /// <summary>
    /// This is null when no room is current or the room has no VillageManager, and every use checks
    /// it first.
    /// </summary>
    VillageManager m_BaseStation;

    #endregion

    #region MonoBehaviour

    void OnDisable() {
        TutorialEventHandler.eventDispatched -= HandleTutorialEventHandler_eventDispatched;
        if (m_BaseStation && m_BaseStation.slotQueueController) {
            m_BaseStation.slotQueueController.OnEventTriggered -= HandleBaseStation_slotQueueController_OnEventTriggered;
        }
    }

    void Start() {
        m_ShowPointer = GetComponent<TutorialShowPointer>();
        m_BaseStation = FindBaseStation();

        // Handle events.
        TutorialEventHandler.eventDispatched -= HandleTutorialEventHandler_eventDispatched;
        TutorialEventHandler.eventDispatched += HandleTutorialEventHandler_eventDispatched;

        // Set the conditions, depending on the state.
        switch (m_State) {
            case State.QueueProducts1: HandleStart_QueueProducts1(); break;
            case State.CollectProducts1: HandleStart_CollectProducts1(); break;
            case State.QueueProducts2: HandleStart_QueueProducts2(); break;
            case State.WaitProducts: HandleStart_WaitProducts(); break;
            case State.Completed: HandleStart_Completed(); break;
            default: break;
        }
    }

    #endregion

    #region Handlers

    void HandleTutorialEventHandler_eventDispatched(TutorialEventHandler.TutorialEvent e) {
        switch (e) {
            // Tap product, but not allowed to collect.
            case TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_COLLECT_NOT_ALLOWED: {
                switch (m_State) {
                    case State.QueueProducts1:
                    case State.QueueProducts2: {
                        // In the queue steps, collecting is blocked. The refused transition is
                        // reported, and the pointer is shown again to guide the player.
                        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED);
                        // Ensures the point is visible, by calling reset, first.
                        m_ShowPointer.Reset();
                        m_ShowPointer.Show();
                        break;
                    }
                    case State.WaitProducts: {
                        // In the waiting step, the tap is refused but no pointer appears.
                        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED);
                        break;
                    }
                    default: break;
                }
                break;
            }
            // Tap the empty slot, but not allowed to start the product.
            case TutorialEventHandler.TutorialEvent.PRODUCT_SLOT_START_NOT_ALLOWED: {
                switch (m_State) {
                    case State.CollectProducts1: {
                        // Only the collect step answers a blocked start tap; other steps ignore it
                        // here.
                        FloatingFeedbackTextManager.Instance.ShowText("Please collect all items", 100f, 2.0f);
                        break;
                    }
                    default: break;
                }
                break;
            }
            default: break;
        }
    }

    void HandleBaseStation_slotQueueController_OnEventTriggered(SlotQueueController.EventType e) {
        switch (e) {
            case SlotQueueController.EventType.ProductCollected:
            case SlotQueueController.EventType.ProductCompleted: {
                // Both events can change which slot should be pointed at, so the target is found
                // again.
                FindNextTargetProduct();
                break;
            }
            default: break;
        }
    }

    #endregion

    #region Private

    VillageManager FindBaseStation() {
        var hotel = HotelTouchManager.Instance.currentRoom;
        // Trying to avoid expensive searches.
        if (null == hotel) { return (null); }
        var village = hotel.GetComponent<VillageManager>();
        return (village);
    }

    void SetCollectEnabled(bool value) {
        // If the station or its queue is missing, the call does nothing.
        if (m_BaseStation && m_BaseStation.slotQueueController) {
            m_BaseStation.slotQueueController.collectEnabled = value;
        }
    }

    void SetStartProductEnabled(bool value) {
        if (m_BaseStation && m_BaseStation.slotQueueController) {
            m_BaseStation.slotQueueController.startProductEnabled = value;
        }
    }

    #endregion

    #region QueueProducts1

    void HandleStart_QueueProducts1() {
        SetCollectEnabled(false);
        SetStartProductEnabled(true);
    }

    #endregion

    #region CollectProducts1

    void HandleStart_CollectProducts1() {
        SetCollectEnabled(true);
        SetStartProductEnabled(false);
        // Resgister for events.
        if (m_BaseStation && m_BaseStation.slotQueueController) {
            // Removing before adding prevents a duplicate handler on the same queue.
            m_BaseStation.slotQueueController.OnEventTriggered -= HandleBaseStation_slotQueueController_OnEventTriggered;
            m_BaseStation.slotQueueController.OnEventTriggered += HandleBaseStation_slotQueueController_OnEventTriggered;
        }
        FindNextTargetProduct();
    }

    void FindNextTargetProduct() {
        if (null == m_BaseStation || null == m_BaseStation.slotQueueController) { return; }
        // Only slots in section 0 are candidates.
        var candidates = m_BaseStation.slotQueueController.GetSlotControllersBySection(0);
        // A working slot wins over a completed one. For example, slots in the order [Completed,
        // Working] point at the second. If neither state is found, the pointer is left as it was.
        var slotController = candidates.FirstOrDefault(x => SlotController.State.Working == x.state);
        if (null == slotController) {
            slotController = candidates.FirstOrDefault(x => SlotController.State.Completed == x.state);
        }
        if (null == slotController) { return; }
        // Passing false skips inactive children. The target may be null and is passed to Show as
        // it is.
        var target = slotController.GetComponentInChildren<TutorialUIHintTarget>(false);
        m_ShowPointer.Show(target);
    }

    #endregion

    #region QueueProducts2

    void HandleStart_QueueProducts2() {
        SetCollectEnabled(false);
        SetStartProductEnabled(true);
    }

    #endregion

    #region WaitProducts

    void HandleStart_WaitProducts() {
        SetCollectEnabled(false);
        SetStartProductEnabled(false);
    }

    #endregion

    #region Completed

    /// <summary>
    /// The finished step restores both collecting and starting products.
    /// </summary>
    void HandleStart_Completed() {
        SetCollectEnabled(true);
        SetStartProductEnabled(true);
    }

    #endregion
}
