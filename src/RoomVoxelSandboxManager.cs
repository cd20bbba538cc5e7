/*
 * Voxel version of the room sandbox. It loads deco static data, initializes the room controller
 * with the serialized room camera, runs DecoVoxelController.StaticInit before initializing and
 * registering every active DecoVoxelController, and starts the touch manager. LeanTouch finger
 * events are forwarded and the touch manager is polled each frame; unlike the non-voxel sandbox,
 * no frame-rate cap is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomVoxelSandboxManager : MonoBehaviour
{
    [SerializeField]
    Camera m_RoomCamera;

    [SerializeField]
    RoomVoxelController m_RoomController;

    [SerializeField]
    RoomVoxelTouchManager m_DecoTouchManager;

    [SerializeField]
    RoomPieceRefs m_RoomComponents;

    // Use this for initialization
    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        InitializeStaticData();

        m_RoomController.Initialize(m_RoomCamera, m_RoomComponents);

        // Runs the deco class's static setup before any deco instance is initialized below.
        DecoVoxelController.StaticInit();

        // Only active DecoVoxelController objects are found and registered.
        DecoVoxelController[] decoControllers = FindObjectsOfType<DecoVoxelController>();
        for (int i = 0; i < decoControllers.Length; ++i)
        {
            DecoVoxelController decoController = decoControllers[i];
            decoController.Initialize(decoController.data);
            m_RoomController.AddDeco(decoController);
        }

        m_DecoTouchManager.Initialize(m_RoomController, null);
        m_DecoTouchManager.StartHandlingTouches();

        InitializeTouchInput();
    }

    void InitializeTouchInput()
    {
        // Handlers are added here and removed in OnDestroy.
        Lean.LeanTouch.OnFingerDown += OnFingerDown;
        Lean.LeanTouch.OnFingerUp += OnFingerUp;
    }

    void OnDestroy()
    {
        // Removes the static LeanTouch handlers so the events no longer reference this destroyed
        // object.
        Lean.LeanTouch.OnFingerDown -= OnFingerDown;
        Lean.LeanTouch.OnFingerUp -= OnFingerUp;
    }

    void OnFingerDown(Lean.LeanFinger finger)
    {
        m_DecoTouchManager.onFingerDown(finger);
    }

    void OnFingerUp(Lean.LeanFinger finger)
    {
        m_DecoTouchManager.onFingerUp(finger);
    }

    void OnFingerUpdate()
    {
        // Skips the per-frame poll when no touch manager is assigned.
        if (null == m_DecoTouchManager)
            return;

        m_DecoTouchManager.TouchUpdate();
    }

    // Update is called once per frame
    void Update()
    {
        OnFingerUpdate();
    }

    void InitializeStaticData()
    {
        DecoStaticData.Load("decorations");
    }

    void DumpWarnings()
    {
        Debug.Log(m_RoomCamera);
        Debug.Log(m_RoomController);
    }
}
