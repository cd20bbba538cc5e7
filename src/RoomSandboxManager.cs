/*
 * Sets up a standalone room scene. Awake loads the "decorations" static data, initializes the room
 * controller with Camera.main, initializes every active DecoController with its own data and
 * registers it, then starts the deco touch manager. LeanTouch finger down and up events are
 * forwarded to the touch manager, and Update polls it each frame. Static data is loaded before any
 * deco is initialized.
 */
using UnityEngine;

public class RoomSandboxManager : MonoBehaviour
{
    [SerializeField]
    Camera m_RoomCamera;
    public Camera roomCamera { get { return m_RoomCamera; } }

    [SerializeField]
    RoomController m_RoomController;
    public RoomController roomController { get { return m_RoomController; } }

    [SerializeField]
    RoomDecoTouchManager m_DecoTouchManager;

    [SerializeField]
    RoomPieceRefs m_RoomComponents;

    // Use this for initialization
    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Caps rendering at 60 frames per second for this scene.
        Application.targetFrameRate = 60;
        InitializeStaticData();

        // The main camera is passed here; the serialized camera is only exposed through
        // roomCamera.
        m_RoomController.Initialize(Camera.main, m_RoomComponents);
        // FindObjectsOfType returns only active objects, so inactive decos are not registered.
        DecoController[] decoControllers = FindObjectsOfType<DecoController>();
        for (int i=0; i < decoControllers.Length; ++i)
        {
            DecoController decoController = decoControllers[i];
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
        // LeanTouch events are static, so unless the handlers are removed they would keep calling
        // into this destroyed object.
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
}
