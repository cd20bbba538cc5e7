using UnityEngine;

/// <summary>
/// Mill that makes products one by one from a queue.
/// </summary>
[RequireComponent(typeof(UnlockRoomManager))]
[RequireComponent(typeof(MillTouchManager))]
public class SerialMillController : MillController {
    [SerializeField]
    private GameObject m_BaseMeshObject;

    // -------------------------------
    // Other variables
    // -------------------------------

    [SerializeField]
    private MillWorkerController m_WorkerController;

    [SerializeField]
    private SerialMillViewController m_ViewControllerPrefab;

    /// <summary>
    /// Slot category we're using.
    /// </summary>
    [SerializeField]
    private string m_SlotCategory;

    /// <summary>
    /// Controller for this mill's slots.
    /// </summary>
    private ChefSlotQueueController m_SlotQueueController;

    /// <summary>
    /// Each validation failure below returns early and leaves the mill only partly set up; no event
    /// handler is attached and the worker state stays unset.
    /// </summary>
    public override void Initialize(MillStaticData staticData, ResourceIconsManager iconsManager) {
		
        base.Initialize(staticData, iconsManager);
        
        // Validation
        if (null == unlockRoomManager || null == touchManager) {
            Debug.LogWarning("Missing required components.");
            return;
        }

        // Create view
        MillViewController viewController = CreateViewController(m_ViewControllerPrefab);
        if (null == viewController) {
            Debug.LogWarning("Failed to create view controller.");
            return;
        }
        // Initialize on the view must run before the slot queue controller is fetched and used,
        // since that controller lives on the created view object.
        viewController.Initialize(MillStaticData.Category.Serial, this.staticData.typeId, transform.position);

        // Get slot controller
        m_SlotQueueController = viewController.GetComponent<ChefSlotQueueController>();
        if (null == m_SlotQueueController) {
            Debug.LogWarning("Missing slot queue controller.");
            return;
        }
        
        // Touch init
        touchManager.Initialize(viewController, HotelTouchManager.Instance);

        // Init slot queue controller
        m_SlotQueueController.InitializeWithSerial(m_SlotCategory, unlockRoomManager.roomLocalId, iconsManager);
        // Subscribed after the serial slot setup, so events raised during that setup do not reach
        // the handler.
        m_SlotQueueController.OnEventTriggered += HandleSlotQueueController_OnStateChanged;

        // State must be updated since slot is by default busy.
        bool busy = 0 < m_SlotQueueController.GetBusySlotCount();
        // The queue can already be busy after setup, and no start event follows for it, so the
        // worker state is set here once by hand.
        SetWorkerBusy(busy);
    }

    /// <summary>
    /// Handle state changes from slot queue controller.
    /// </summary>
    /// <param name="evt">Slot queue controller event type.</param>
    private void HandleSlotQueueController_OnStateChanged(SlotQueueController.EventType evt) {
        if (null == m_SlotQueueController) {
            Debug.LogWarning("Missing slot queue controller.");
            return;
        }

        UberDebug.LogChannel("MILL", evt.ToString());

        // Only start and completion change how many slots are busy; a slot being added changes
        // nothing, so the worker state is left alone.
        switch(evt) {
        case SlotQueueController.EventType.ProductStarted:
        case SlotQueueController.EventType.ProductCompleted:

            // Update state
            bool busy = 0 < m_SlotQueueController.GetBusySlotCount();
            SetWorkerBusy(busy);
            
            break;

        case SlotQueueController.EventType.SlotAdded:
            break;
        }
    }

    /// <summary>
    /// Working when at least one slot is busy, idle when none is; there is no other state for the
    /// worker here.
    /// </summary>
    private void SetWorkerBusy(bool busy) {
        if (busy) {
            m_WorkerController.state = MillWorkerController.State.Working;
        } else {
            m_WorkerController.state = MillWorkerController.State.Idle;
        }
    }
    
    public override void ShowBuildPreview() {
        base.ShowBuildPreview();

        // In build preview only the base mesh is shown and the worker is hidden.
        m_BaseMeshObject.SetActive(true);
        
        m_WorkerController.gameObject.SetActive(false);
    }
}
