/*
 * Sets up a village workstation and keeps its worker controllers in step with its production
 * slots. Awake registers the UnlockRoomManager. Initialize then instantiates the view prefab under
 * this transform, enables that manager, and wires the view's MillSlotQueueController and
 * MillStationTouchManager to the room's local id. It also subscribes to slot events. Start and
 * completion events set every worker to Working or Idle from the busy slot count, and a collection
 * that leaves no busy slot calls StationEmpty on each worker. Clean destroys the instantiated
 * view.
 */
using UnityEngine;

/// <summary>
/// Manages a village workstation: its view, slot queue and workers.
/// </summary>
[RequireComponent(typeof(UnlockRoomManager))]
public class VillageManager : MonoBehaviour
{
    public GameObject viewPrefab;
    public string slotCategory;


    public ResourceIconsManager iconsManager;


    public MillWorkerController[] m_WorkerControllers;
    
    
    
    [SerializeField]
    private GameObject village;
    
    /// <summary>
    /// Null until Initialize runs, and it stays null if the view prefab has no
    /// MillSlotQueueController.
    /// </summary>
    private MillSlotQueueController m_SlotQueueController;
    public MillSlotQueueController slotQueueController
    {
        get { return m_SlotQueueController; }
    }
    
    public Renderer villageRenderer;
    public Animator villageAnimator;
  
    private void Awake ()
    {
        UnlockRoomManager unlockRoomManager = GetComponent<UnlockRoomManager>();
        unlockRoomManager.Register();
    }
    
    /// <summary>
    /// Initialize village
    /// </summary>
    public void Initialize (HotelTouchManager hotelTouchManager)
    {
        // SetParent keeps the world position, so setting localPosition to zero afterwards places
        // the view exactly at this object's origin.
        village = Instantiate (viewPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        village.transform.SetParent(transform);
        village.transform.localPosition = Vector3.zero;
        
        UnlockRoomManager unlockRoomManager = GetComponent<UnlockRoomManager>();
        unlockRoomManager.enabled = true;
        
        m_SlotQueueController = village.GetComponent<MillSlotQueueController>();
		if (m_SlotQueueController)
		{
			m_SlotQueueController.SetVillageAnimator(villageAnimator);
            m_SlotQueueController.InitializePageAndSlotControllers(unlockRoomManager.roomLocalId);
            m_SlotQueueController.InitializeWithParallel(slotCategory, unlockRoomManager.roomLocalId, iconsManager);
			    
			m_SlotQueueController.OnEventTriggered += HandleQueueController_OnEventTriggered;
		}

		MillStationTouchManager touchManager = village.GetComponent<MillStationTouchManager>();
		if (touchManager)
		{
			touchManager.Initialize(hotelTouchManager, unlockRoomManager);
		}
		
		// State must be updated since slot is by default busy.
		int busySlotCount = m_SlotQueueController ? m_SlotQueueController.GetBusySlotCount() : 0;
		// With no slot controller the count is 0, so every worker starts Idle.
		SetWorkerBusy(0 < busySlotCount);
    }

    /// <summary>
    /// Handle event that slot queue is triggered.
    /// </summary>
    /// <param name="evt">Event type.</param>
    private void HandleQueueController_OnEventTriggered(SlotQueueController.EventType evt) {
        if (null == m_SlotQueueController) {
            Debug.LogWarning("Missing slot queue controller.");
            return;
        }

        switch(evt) {
        case SlotQueueController.EventType.ProductStarted:
        case SlotQueueController.EventType.ProductCompleted:

			int busySlotCount = m_SlotQueueController.GetBusySlotCount();
			SetWorkerBusy(0 < busySlotCount);
        
            break;

        case SlotQueueController.EventType.SlotAdded:
            break;

        // Workers are told the station is empty only when no slot is busy after a collection.
        // Example: 2 busy slots, one collected, leaves 1 busy, so nothing happens.
        case SlotQueueController.EventType.ProductCollected:

			busySlotCount = m_SlotQueueController.GetBusySlotCount();
			if (busySlotCount <= 0)
			{


				//ako je slot prazan nakon sto je skupljen proizvod
				//dogodila se prodaja ili slicno
				WorkerStationEmpty();
			}
			
			  
            break;
        }
    }

    private void WorkerStationEmpty()
    {
	    
        int workersLength = m_WorkerControllers.Length;
       
        for (int i = 0; i<workersLength; i++)
        {
	        m_WorkerControllers[i].StationEmpty();
	       
        }
        
    }

    /// <summary>
    /// Gives every worker the same state; an empty array makes this a no-op.
    /// </summary>
    private void SetWorkerBusy(bool busy) {

        int workersLength = m_WorkerControllers.Length;
        MillWorkerController.State state = busy ? MillWorkerController.State.Working:MillWorkerController.State.Idle;
        for (int i = 0; i<workersLength; i++)
        {
	        m_WorkerControllers[i].state = state;
        }
       
    }

    /// <summary>
    /// When user drag room remove village;
    /// </summary>
    public void Clean()
    {
	    // The null check makes repeated Clean calls harmless. Unity's Destroy removes the object
	    // at the end of the frame.
	    if (null != village)
	    {
		    Destroy(village);
		    village = null;
	    }
    }
}
