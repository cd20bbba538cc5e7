/*
 * Routes Lean touch events for the hotel scene and drives its cameras. Each finger down either
 * goes to the TouchManager of the room under the finger or to currentTouchManager, the one that
 * also gets the per-frame updates. When this component is itself the current manager, it moves the
 * hotel camera by drag, pinch zoom and swipe velocity. TransitionRoomView and TransitionHotelView
 * tween the room zoom camera between the hotel view and a room close-up. Each tween's completion
 * calls TransitionComplete, which commits CurrentViewMode and then enters any room queued in
 * targetRoom.
 */
using Grand.Util;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;


/// <summary>
/// Both dispatches touches and implements TouchManager itself, so
/// SwitchToTouchManager(this.gameObject) hands control back to hotel-level camera handling.
/// </summary>
[ExposeInCheatMenu("HotelTouchManager")]
public class HotelTouchManager : MonoBehaviour, TouchManager
{
	/// <summary>
	/// While true, OnFingerDown forwards to a hit room's manager even if that manager is inactive,
	/// taps are dropped and LateUpdate skips the hotel camera update. The next finger up clears it
	/// and marks the following swipe to be ignored.
	/// </summary>
	public static bool collectionActive = false;
	/// <summary>
	/// IN_TRANSITION is set while a camera tween or pan runs; most gesture handlers return early
	/// while it holds.
	/// </summary>
	public enum ViewMode
	{
		ROOM,
		HOTEL,
		IN_TRANSITION,
		SELECTION,
		BUILD_BASEMENT,
		// Not entered by the hotel's own transitions (a mill is entered as ROOM); callers test it.
		KITCHEN,
		EDITOR,
	}

	/// <summary>
	/// The view modes under their older names.
	/// </summary>
	public static class HotelViewMode
	{
		public const ViewMode EditorMode = ViewMode.EDITOR;
	}

	public delegate void OnTransitionToRoomCompleteDelegate();
	public delegate void OnTransitionToHotelCompleteDelegate();

	/// <summary>
	/// Filters the raycast in RoomFromRayCast.
	/// </summary>
	public LayerMask LayerMask = -5;

	/// <summary>
	/// Entering ROOM activates this camera and copies the hotel camera's settings into it.
	/// TransitionCameraTo then tweens this camera's transform in both directions, and it is
	/// deactivated once the hotel view is restored.
	/// </summary>
	[SerializeField] private Camera m_RoomZoomCamera;
	public Camera roomZoomCamera { get { return this.m_RoomZoomCamera; } private set { this.m_RoomZoomCamera = value; } }

	[SerializeField] private Camera m_HotelCamera;
	public Camera hotelCamera { get { return this.m_HotelCamera; } }

	public GameObject HUD;
	[SerializeField] private AudioListener m_RoomZoomAudioListener;
	/// <summary>
	/// Disabled while the room camera is shown and enabled again when the hotel view is restored or
	/// transitions are killed.
	/// </summary>
	[SerializeField] private AudioListener m_MainCamAudioListener;
	/// <summary>
	/// Start replaces the serialized value with the renderer on the scene object named DarkFade.
	/// Its material alpha follows fadeAlphaTarget during transitions.
	/// </summary>
	[SerializeField] private Renderer fadeDarkRenderer;
	[SerializeField] private HUDElementsVisibilityManager m_HudManager;

	/// <summary>
	/// Receives per-frame updates and finger events that no room claims. Start sets it to this
	/// component, and SwitchToTouchManager replaces it so the old manager first gets
	/// StopHandlingTouches.
	/// </summary>
	private TouchManager currentTouchManager;
	/// <summary>
	/// The manager of the room hit by the current press; it is cleared on finger up when it was
	/// active.
	/// </summary>
	private TouchManager activeTouchManager;
	public bool dragActive = false;
	/// <summary>
	/// Counts accepted finger downs and is decremented on finger up, never below zero. A finger
	/// that goes down during IN_TRANSITION is not counted.
	/// </summary>
	public int fingerCount = 0;

	/// <summary>
	/// The first finger of a press; both drag handlers bail out until it is set and has moved past
	/// theThresholdBetweenTapAndDrag.
	/// </summary>
	public Lean.LeanFinger draggingFinger = null;

	/// <summary>
	/// One-shot flag consumed by the next tap that reaches the check.
	/// </summary>
	public bool ignoreThisTap = false;
	/// <summary>
	/// One-shot flag consumed by the next swipe. Finger up sets it when a touch manager handled the
	/// press, so lifting that finger does not fling the hotel camera.
	/// </summary>
	public bool ignoreThisSwipe = false;

	/// <summary>
	/// Set by TouchLateUpdate when two or more fingers zoom. It lowers the pinch threshold from
	/// 0.03 to 0.005 so a running zoom keeps going, and swipes are ignored until every finger has
	/// lifted.
	/// </summary>
	public bool didPinchZoom = false;

	/// <summary>
	/// Both are set only between BeginOverviewScreen and EndOverviewScreen.
	/// </summary>
	private bool ignorePinchZoom = false;
	private bool lockHorizonAxis = false;

	private bool _ignoreGestures = false;

	/// <summary>
	/// Setting it true also forgets the press in progress, because finger ups that arrive while
	/// gestures are ignored are not counted.
	/// </summary>
	public bool ignoreGestures
	{
		get
		{
			return _ignoreGestures;
		}
		set
		{
			_ignoreGestures = value;
			LogTouch("Ignore Gestures being set to " + value);
			if(value)
			{
				fingerCount = 0;
				draggingFinger = null;
			}
		}
	}

	/// <summary>
	/// Bounds for camera depth in front of the finger point during pinch zoom; PanCameraToTarget
	/// maps a zoomLevel of 0 to maxZoom and 1 to minZoom.
	/// </summary>
	[ExposeInCheatMenuAsRange("Min Zoom", 10f, 20f)]
	public float minZoom;
	[ExposeInCheatMenuAsRange("Max Zoom", 60f, 80f)]
	public float maxZoom;

	/// <summary>
	/// When set, TouchLateUpdate overrides camera x and y with this object's position every frame.
	/// </summary>
	private GameObject cameraTrackTarget = null;

	/// <summary>
	/// Captured in Start. Its z is the pan depth when PanCameraToTarget does not zoom.
	/// </summary>
	public Vector3 hotelInitialCameraPosition { get; private set; }
	/// <summary>
	/// Local euler angles captured in Start; used as the target rotation for returns to the hotel
	/// and for pans.
	/// </summary>
	public Vector3 hotelviewRotation { get; private set; }

	/// <summary>
	/// Checked in list order on each single tap before rooms, and the first hit wins. Null entries
	/// are skipped.
	/// </summary>
	private System.Collections.Generic.List<ITappableGameObject> m_Tappables = new System.Collections.Generic.List<ITappableGameObject>();

	/// <summary>
	/// Compared with draggingFinger.TotalDeltaMagnitude; a smaller movement is still treated as a
	/// possible tap.
	/// </summary>
	public float theThresholdBetweenTapAndDrag;

	/// <summary>
	/// Invoked from the translation tween's completion for the matching mode, before
	/// TransitionComplete runs.
	/// </summary>
	public OnTransitionToHotelCompleteDelegate OnTransitionToHotelComplete;
	public OnTransitionToRoomCompleteDelegate OnTransitionToRoomComplete;

	/// <summary>
	/// Starts with an empty handler so HandlePanCameraCompleted can invoke it without a null check.
	/// </summary>
	public event Action OnAutoPanCameraCompleted = () => { };

	public GameObject currentRoom = null;
	/// <summary>
	/// Hotel camera position saved when a room zoom starts from HOTEL; TransitionHotelView tweens
	/// back to it.
	/// </summary>
	private Vector3 positionBeforeZoom;
	private Color cameraColorBeforeZoom;
	/// <summary>
	/// TransitionComplete commits a mode only once all three tweens have finished.
	/// </summary>
	private Tweener currentTranslation = null;
	private Tweener currentRotation = null;
	private Tweener currentFade = null;

	public float transitionTime = 1.0f;

	/// <summary>
	/// CurrentViewMode is what gestures check; TargetViewMode is where the last transition or pan
	/// is heading.
	/// </summary>
	public ViewMode CurrentViewMode = ViewMode.HOTEL;
	public ViewMode TargetViewMode = ViewMode.HOTEL;

	/// <summary>
	/// When not empty, taps transition only to objects that carry a TutorialTransitionTarget with
	/// this name.
	/// </summary>
	public string TransitionKey = string.Empty;

	/// <summary>
	/// Set when entering or leaving a room that has an IRoomController. While set,
	/// KillCurrentTransitions refuses, so a multi-finger drag cannot cut that transition short.
	/// TransitionComplete and Reset clear it.
	/// </summary>
	private bool ignoreTransitionKill = false;

	private float dragSpeed = 0.0f;
	/// <summary>
	/// Alpha of the dark fade, tweened between 0 and 0.5.
	/// </summary>
	public float fadeAlphaTarget = 0.0f;

	/// <summary>
	/// A room queued while the view is not HOTEL; the camera first returns to the hotel, then
	/// TransitionSequenceAction enters this room.
	/// </summary>
	private GameObject targetRoom = null;

	/// <summary>
	/// Applied to the room camera after it copies the hotel camera, replacing the copied culling
	/// mask.
	/// </summary>
	[SerializeField] private LayerMask m_RoomCameraCullingMask;

	private static HotelTouchManager s_Instance;
	/// <summary>
	/// Looks up the component lazily. While none exists it warns and returns null, and the lookup
	/// is repeated on the next access.
	/// </summary>
	public static HotelTouchManager Instance
	{
		get
		{
			if(null == s_Instance)
			{
				s_Instance = GameObject.FindObjectOfType<HotelTouchManager>();
				if(null == s_Instance)
				{
					Debug.LogWarning("Could not find HotelTouchManager component in the scene. Could not initialise singleton instance.");
				}
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Resets the static state so a reloaded scene starts with no cached instance and collection
	/// mode off.
	/// </summary>
	[StaticClean]
	public static void StaticClean()
	{
		s_Instance = null;
		collectionActive = false;
	}

	private void Awake()
	{
		HUD.SetActive(true);
	}

  /// <summary>
  /// Captures the hotel camera pose used later for returning from rooms and for pans.
  /// </summary>
  void Start()
  { 
	// Do this here instead of in the editor, because the editor UI callback chain was getting really long/unmaintainable
	GameObject fadeGameObject = GameObject.Find("DarkFade");
	if(null == fadeGameObject)
	{
		Debug.LogWarning("Could not find GameObject called DarkFade in scene");
	}
	else
	{
		fadeDarkRenderer = fadeGameObject.GetComponent<Renderer>();
		if(null == fadeDarkRenderer)
		{
			Debug.LogWarning("Renderer not found on fade GameObject.");
		}
		else
		{
			fadeDarkRenderer.enabled = false;
		}
	}
	currentTouchManager = this;
	hotelInitialCameraPosition = m_HotelCamera.transform.position;
	hotelviewRotation = m_HotelCamera.transform.localRotation.eulerAngles;
  }

 #region lean
	/// <summary>
	/// Subscriptions match the unsubscriptions in OnDisable one for one, so the handlers are never
	/// attached twice.
	/// </summary>
	private void OnEnable()
	{
		// Hook into the events we need
		Lean.LeanTouch.OnFingerDown += OnFingerDown;
		Lean.LeanTouch.OnFingerUp += OnFingerUp;
		Lean.LeanTouch.OnFingerTap += OnFingerTap;
		Lean.LeanTouch.OnMultiTap += OnMultiTap;
		Lean.LeanTouch.OnSoloDrag += OnSoloDrag;
		Lean.LeanTouch.OnMultiDrag += OnMultiDrag;
		Lean.LeanTouch.OnFingerSwipe += OnFingerSwipe;
		Lean.LeanTouch.OnPinch += OnPinch;
	}

	private void OnDisable()
	{
		// Unhook the events
		Lean.LeanTouch.OnFingerDown -= OnFingerDown;
		Lean.LeanTouch.OnFingerUp -= OnFingerUp;
		Lean.LeanTouch.OnFingerTap -= OnFingerTap;
		Lean.LeanTouch.OnMultiTap -= OnMultiTap;
		Lean.LeanTouch.OnSoloDrag -= OnSoloDrag;
		Lean.LeanTouch.OnMultiDrag -= OnMultiDrag;
		Lean.LeanTouch.OnFingerSwipe -= OnFingerSwipe;
		Lean.LeanTouch.OnPinch -= OnPinch;
		// Finger ups missed while disabled would leave a stale count and dragging finger, so both
		// are cleared here.
		draggingFinger = null;
		fingerCount = 0;
	}


	/// <summary>
	/// Null is ignored; duplicates are not checked.
	/// </summary>
	public void AddTappable(ITappableGameObject obj)
	{
		if(obj == null) { return; }

		m_Tappables.Add(obj);
	}
	

	/// <summary>
	/// Looks on the object itself first and then in its children; returns null after logging when
	/// neither has a TouchManager.
	/// </summary>
	private TouchManager GetTouchManager(GameObject room)
	{
		TouchManager tm = room.GetComponent<TouchManager>();
		if(tm == null)
			tm = room.GetComponentInChildren<TouchManager>();

		if(tm == null)
		{
			Debug.Log("Failed to TouchManager on "+room.name);
		}
		
		return tm;
	}

	/// <summary>
	/// Uses the room camera only in ROOM mode when one exists; with no camera at all it returns
	/// Vector3.zero.
	/// </summary>
	public Vector3 WorldToScreenPoint(Vector3 worldPoint)
	{
		Camera cam = m_HotelCamera;
		if(CurrentViewMode == ViewMode.ROOM && null != roomZoomCamera)
		{
			cam = roomZoomCamera;
		}
		if(null == cam)
		{
			Debug.LogWarning("Missing camera.");
			return Vector3.zero;
		}

		return cam.WorldToScreenPoint(worldPoint);
	}

	/// <summary>
	/// Tweens the room zoom camera, not the hotel camera, to pos and rotation over transitionTime
	/// and sets TargetViewMode. Callers set CurrentViewMode to IN_TRANSITION themselves.
	/// </summary>
	public void TransitionCameraTo(Vector3 pos, Vector3 rotation, ViewMode mode, bool shouldUseFade, float transitionTime)
	{
		if(mode == ViewMode.ROOM)
		{
			m_MainCamAudioListener.enabled = false;
			roomZoomCamera.gameObject.SetActive(true);
			// Copying first makes the zoom start from exactly the hotel view.
			roomZoomCamera.CopyFrom(m_HotelCamera);
			roomZoomCamera.cullingMask = m_RoomCameraCullingMask;
		}

		if(shouldUseFade)
		{
			if(mode == ViewMode.HOTEL)
			{
				// Alpha jumps to 0.5 here, then OnUpdate writes fadeAlphaTarget as it runs down to
				// 0.
				fadeDarkRenderer.material.color = new Color(0,0,0,0.5f);
				float start = 0;
			  	currentFade = DOTween.To(()=> fadeAlphaTarget, x=> fadeAlphaTarget = x, start, transitionTime)
					.SetEase(Ease.Linear)
					.OnUpdate(() => { fadeDarkRenderer.material.color = new Color(0,0,0,fadeAlphaTarget); })
					.OnComplete(() =>
					{
						// With another room queued, the renderer stays enabled so the dark fade
						// carries into the next zoom.
						if(null == targetRoom)
						{
							fadeDarkRenderer.enabled = false;
						}
					});
			}
			else
			{
				// Fade in: enabled and cleared, then alpha rises to 0.5.
				fadeDarkRenderer.enabled = true;
				fadeDarkRenderer.material.color = Color.clear;
				float end = 0.5f;
			  	currentFade = DOTween.To(()=> fadeAlphaTarget, x=> fadeAlphaTarget = x, end, transitionTime).SetEase(Ease.Linear)
					.OnUpdate(() => { fadeDarkRenderer.material.color = new Color(0,0,0,fadeAlphaTarget); });
			}

		}

		// Translation and rotation each call TransitionComplete when they finish; the call from
		// whichever finishes last passes its completion check.
		currentTranslation = roomZoomCamera.transform.DOMove(pos, transitionTime).SetEase(Ease.OutCubic).OnComplete(() =>
				{
					LogTouch("Translation done");
					
					if(mode == ViewMode.ROOM)			
				    {						
				    	if(OnTransitionToRoomComplete != null)				
				        {						
				        	OnTransitionToRoomComplete();				
				        }										
						
				        // Clears the queue once the room view has been reached.
				        targetRoom = null;					
				    }	
					else if(mode == ViewMode.HOTEL)
					{									
						if(OnTransitionToHotelComplete != null)				
						{					
				    		OnTransitionToHotelComplete();					
						}
						else
						{
						}						

						// Should register when transitioning back to a base game transition/user control
						TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITIONED_TO_HOTEL);  
					}
					else
					{
						UberDebug.Log ("Failed to call OnTransitionToHotelComplete() because mode was " + mode.ToString ());
					}
					
					TransitionComplete (mode);
				});

		Ease rotationEasing = mode == ViewMode.HOTEL ? Ease.OutCirc : Ease.OutQuad;
		currentRotation = roomZoomCamera.transform.DOLocalRotate(rotation, transitionTime).SetEase(rotationEasing).OnComplete(() =>
		{
			LogTouch("Rotation done");
			TransitionComplete(mode);
		});

		TargetViewMode = mode;
	}

	/// <summary>
	/// Commits the mode once rotation and translation are complete and no fade is running. Leaving
	/// to HOTEL also hides the room camera, restores the main listener and re-enables resource
	/// icons. It then continues to any queued room.
	/// </summary>
	public void TransitionComplete(ViewMode mode)
	{
		bool isFadeActive = (currentFade != null && !currentFade.IsComplete());

		LogTouch("TransitionComplete");
		if(currentRotation.IsComplete() && currentTranslation.IsComplete() && isFadeActive == false)
		{
			LogTouch("Transition completed");
			CurrentViewMode = mode;
			if(mode == ViewMode.HOTEL)
			{
				roomZoomCamera.gameObject.SetActive(false);
				m_MainCamAudioListener.enabled = true;
				ResourceIconsManager.SetIconsEnabled(true);
			}
			ignoreTransitionKill = false;
			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITIONED_TO_ROOM);
			TransitionSequenceAction();
		}
		else
		{
			LogTouch("Completion unsuccessful");
		}
	}

	/// <summary>
	/// Returns early when nothing is queued; otherwise it enters the queued room, which runs
	/// TransitionRoomView again now that the view has reached HOTEL.
	/// </summary>
	public void TransitionSequenceAction()
	{
		if(null == targetRoom)
		{
			return;
		}
		TransitionRoomView(targetRoom);
	}

	/// <summary>
	/// Returns whether anything was killed; OnMultiDrag only takes over the camera when this is
	/// true.
	/// </summary>
	private bool KillCurrentTransitions()
	{
		if(ignoreTransitionKill)
		{
			LogTouch("Ignoring kill order!");
			return false;
		}
		else
		{
			// Translation, rotation and fade are all killed, and the room camera and dark fade are
			// put away so the hotel view takes over.
			currentTranslation.Kill();
			if(null != currentRotation)
			{
				currentRotation.Kill();
			}
			if(null != currentFade)
			{
				currentFade.Kill();
			}
			fadeAlphaTarget = 0.0f;
			if(null != fadeDarkRenderer)
			{
				fadeDarkRenderer.enabled = false;
			}
			roomZoomCamera.gameObject.SetActive(false);
			m_MainCamAudioListener.enabled = true;
			return true;			
		}
	}

	/// <summary>
	/// Starts the return tween to positionBeforeZoom and restores the background color. It hands
	/// touch handling back to this component right away, before the tween ends.
	/// </summary>
	public void TransitionHotelView()
	{
		LogTouch("Transition hotel view from "+CurrentViewMode.ToString());
		positionBeforeZoom.x = m_HotelCamera.transform.position.x;
		// With no room controller, y follows the hotel camera's current height. Otherwise the
		// saved y is kept and the return cannot be killed.
		if(null == currentRoom || null == currentRoom.GetComponent<IRoomController>())
		{
			positionBeforeZoom.y = m_HotelCamera.transform.position.y;
		}
		else
		{
			ignoreTransitionKill = true;
			LogTouch("Ignoring kills!");
		}

		SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.TRANSITION_HOTEL_VIEW);
		TransitionCameraTo(positionBeforeZoom, hotelviewRotation, ViewMode.HOTEL, true, transitionTime);
		m_HotelCamera.backgroundColor = cameraColorBeforeZoom;
		CurrentViewMode = ViewMode.IN_TRANSITION;
		m_HudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
		SwitchToTouchManager(this.gameObject);
	}

	/// <summary>
	/// Zooms to a room, or queues it behind a return to the hotel when not in HOTEL. Example: a
	/// room at (10,5,0) with zoomHeight 2 and zoomLevel 15 gives a camera target of (10,7,-15).
	/// </summary>
	public void TransitionRoomView(GameObject room, bool force = false)
	{
		// Covers both ROOM and IN_TRANSITION.
		if(CurrentViewMode != ViewMode.HOTEL)
		{
			// we're currently transitioning, store the target room object
			targetRoom = room;
			TransitionHotelView();
			return;
		}

		TouchManager touchManager = GetTouchManager(room);
		// Re-selecting the room whose manager is already current does nothing unless force is set.
		if(!force && currentTouchManager == touchManager)
		{
			return;
		}

		LogTouch("Transition room view from "+CurrentViewMode.ToString());
		if(CurrentViewMode == ViewMode.HOTEL)
		{
			positionBeforeZoom = m_HotelCamera.transform.position;
			cameraColorBeforeZoom = m_HotelCamera.backgroundColor;
		}

		// Rooms in these two unlock states only take over touch handling; the camera does not
		// move.
		UnlockRoomManager unlockCtrl = room.GetComponent<UnlockRoomManager>();
		if(unlockCtrl)
		{
			switch(unlockCtrl.currentState)
			{
			case UnlockRoomManager.UnlockState.NOT_UNLOCKABLE:
			case UnlockRoomManager.UnlockState.UNLOCKABLE:
				targetRoom = null;
				if(null != fadeDarkRenderer)
				{
					fadeDarkRenderer.enabled = false;
				}
				currentRoom = room;
				SwitchToTouchManager(room);
				m_HudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
				return;
			}
		}

		currentRoom = room;
		CameraConfiguration camConfig = room.GetComponentInChildren<CameraConfiguration>();
		// Without a camera configuration the view goes back to the hotel instead.
		if(null == camConfig)
		{
			Debug.LogWarning("Could not find CameraConfiguration component in children of room anchor.");
			TransitionHotelView();
			return;
		}

		float zoomPos = camConfig.zoomLevel;
		float zoomHeight = camConfig.zoomHeight;
		cameraColorBeforeZoom = m_HotelCamera.backgroundColor;
		Vector3 cameraPos = m_HotelCamera.transform.position;
		cameraPos.x = room.transform.position.x;
		cameraPos.y = room.transform.position.y + zoomHeight;
		cameraPos.z = -zoomPos + room.transform.position.z;

		// Only the x angle is set; y and z rotate to zero.
		Vector3 angle = Vector3.zero;
		angle.x = camConfig.zoomAngle;
		if(null != currentRoom.GetComponent<IRoomController>())
		{
			ignoreTransitionKill = true;
			ResourceIconsManager.SetIconsEnabled(false);
			LogTouch("Ignoring kills!");
		}

		float timeToTransition = transitionTime;
		if(camConfig.overridesDefaultTransitionTime)
		{
			timeToTransition = camConfig.zoomTransitionTime;
		}
		TransitionCameraTo(cameraPos, angle, ViewMode.ROOM, true, timeToTransition);
		CurrentViewMode = ViewMode.IN_TRANSITION;
		SwitchToTouchManager(room);
	}

	/// <summary>
	/// Pans the hotel camera itself and ignores gestures until the pan ends. Example zoom with
	/// minZoom 15, maxZoom 70 and zoomLevel 0.25: range 55, zoom 0.75×55+15 = 56.25, so z = -56.25.
	/// y is raised by 56.25·tan(angle between world forward and camera forward), about 9.9 at 10°.
	/// </summary>
	public void PanCameraToTarget(Transform targetTransform, bool shouldZoom, float zoomLevel, bool resetOnComplete = true, ViewMode targetViewMode = ViewMode.HOTEL)
	{
		ignoreGestures = true;

		Vector3 targetPosition = hotelInitialCameraPosition;
		targetPosition.x = targetTransform.position.x;
		targetPosition.y = targetTransform.position.y;

		if(shouldZoom)
		{
			// get the zoom level
			float zoomRange = maxZoom - minZoom;
			float zoom = ((1 - zoomLevel) * zoomRange) + minZoom;

			float camAngle = Vector3.Angle(Vector3.forward, m_HotelCamera.transform.forward);
			float yPosAdj = zoom * Mathf.Tan(Mathf.Deg2Rad * camAngle);
			
			targetPosition.z = -zoom;
			targetPosition.y += yPosAdj;
		}
		else
		{
			// Without zoom, depth stays at the initial camera z and only the target's zoomHeight,
			// if configured, is added.
			CameraConfiguration camConfig = targetTransform.GetComponentInChildren<CameraConfiguration>();
			if(camConfig)
			{
				targetPosition.y += camConfig.zoomHeight;
			}
		}

		Vector3 targetRotation = hotelviewRotation;

		CurrentViewMode = ViewMode.IN_TRANSITION;
		TargetViewMode = targetViewMode;

		var panSequence = DOTween.Sequence();
		panSequence.Append(m_HotelCamera.transform.DOMove(targetPosition, transitionTime))
			.Join(m_HotelCamera.transform.DOLocalRotate(targetRotation, transitionTime))
			.OnComplete(() => {
                                HandlePanCameraCompleted(resetOnComplete);
                            });
	}

	/// <summary>
	/// Pans to the target at the current zoom after delay seconds. A pan that follows a dismissed
	/// popup leaves the HUD to the popup flow that asked for it, so the view is not reset when the
	/// pan completes.
	/// </summary>
	public void PanCameraToTarget(Transform targetTransform, bool isPopUpDismiss, float delay, ViewMode currentViewMode)
	{
		// A delay of zero or less pans at once. A positive delay waits in a coroutine that calls
		// this overload again with delay 0.
		if(0f < delay)
		{
			StartCoroutine(PanCameraToTargetAfterDelay(targetTransform, isPopUpDismiss, delay, currentViewMode));
			return;
		}
		PanCameraToTarget(targetTransform, false, 0f, !isPopUpDismiss, currentViewMode);
	}

	private System.Collections.IEnumerator PanCameraToTargetAfterDelay(Transform targetTransform, bool isPopUpDismiss, float delay, ViewMode currentViewMode)
	{
		yield return new WaitForSeconds(delay);
		PanCameraToTarget(targetTransform, isPopUpDismiss, 0f, currentViewMode);
	}

	/// <summary>
	/// Returns the view and input flags to plain hotel state and restores HUD, icons and the main
	/// audio listener.
	/// </summary>
	public void Reset()
	{
		CurrentViewMode = ViewMode.HOTEL;
		TargetViewMode = ViewMode.HOTEL;
		roomZoomCamera.gameObject.SetActive(false);
		m_MainCamAudioListener.enabled = true;
		m_HudManager.SetHUDElementsVisibilityMode(HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE);
		ResourceIconsManager.SetIconsEnabled(true);
		ignoreTransitionKill = false;
		ignoreGestures = false;
		ignoreThisTap = false;
	}

	/// <summary>
	/// CurrentViewMode ends as HOTEL and gestures come back whether or not the full Reset runs.
	/// </summary>
	private void HandlePanCameraCompleted(bool isReset)
	{
		if(isReset)
		{
			Reset();
		}

		CurrentViewMode = ViewMode.HOTEL;
		ignoreGestures = false;

		TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.CAMERA_PAN_FINISHED);
		// Invoke to do things like enable gui elements when pan is finished
		OnAutoPanCameraCompleted();
	}

	/// <summary>
	/// Stops the old manager before looking up the new one; when the lookup finds none, nothing is
	/// started.
	/// </summary>
	public void SwitchToTouchManager(GameObject gameObject)
	{
		if (currentTouchManager != null)
		{
			currentTouchManager.StopHandlingTouches();
		}

		currentTouchManager = GetTouchManager(gameObject);

		LogTouch("Switching to TouchManager "+currentTouchManager);
		if (currentTouchManager == null)
		{
			return;
		}

		currentTouchManager.StartHandlingTouches();
	}

	/// <summary>
	/// Walks up from the hit collider to the nearest ancestor tagged room. It returns null when
	/// nothing is hit or the root is reached without that tag.
	/// </summary>
	public GameObject RoomFromRayCast(Ray ray)
	{
		RaycastHit hitInfo = new RaycastHit();
		if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, LayerMask))
		{
			GameObject rootRoom = hitInfo.collider.gameObject;
			LogTouch("Checking "+rootRoom.name);
			while(rootRoom != null && rootRoom.tag != "room")
			{
				if (rootRoom.transform.parent == null)
					return null;
				rootRoom = rootRoom.transform.parent.gameObject;
			}
			LogTouch("Found "+rootRoom.name);
			return rootRoom;
		}
		LogTouch("No room found");
		return null;
	}

	/// <summary>
	/// Called on finger down so that touching the screen stops any swipe velocity still moving the
	/// camera.
	/// </summary>
	public void KillCameraVelocity()
	{
		if(!Assert.IsNotNull(m_HotelCamera, "Missing Hotel Camera"))
		{
			return;
		}

		CameraHelper camHelper = m_HotelCamera.GetComponent<CameraHelper>();
		if(camHelper != null)
		{
			camHelper.ResetVelocity();
		}
	}

	#endregion
	

	/// <summary>
	/// Passing null stops tracking.
	/// </summary>
	public void TrackCameraToTarget(GameObject target = null)
	{
		cameraTrackTarget = target;
	}

	/// <summary>
	/// Must be paired with EndOverviewScreen, which restores the mode saved here.
	/// </summary>
	public void BeginOverviewScreen()
	{
		viewModeBeforeSelection = CurrentViewMode;
		CurrentViewMode = ViewMode.SELECTION;
		ignorePinchZoom = true;
		lockHorizonAxis = true;
	}
	public void EndOverviewScreen()
	{
		CurrentViewMode = viewModeBeforeSelection;
		ignorePinchZoom = false;
		lockHorizonAxis = false;
	}

	private ViewMode viewModeBeforeSelection;

	#region Lean Gesture Methods
	/// <summary>
	/// Only the first counted finger of a press continues past the count check. A room manager
	/// under the finger takes the event when it is active or a collection is running; otherwise
	/// currentTouchManager gets it.
	/// </summary>
	public virtual void OnFingerDown(Lean.LeanFinger finger)
	{
		LogTouchEvent("OnFingerDown");
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}

		if(CurrentViewMode == ViewMode.IN_TRANSITION)
		{
			return;
		}

		KillCameraVelocity();

		// Update Finger count
		fingerCount ++;
		
		// If its the first finger, assign control
		if(fingerCount == 1)
		{
			if(draggingFinger == null)
			{
				draggingFinger = finger;
			}
		}
		else if (fingerCount == 0)
		{
			draggingFinger = null;
		}
		else
		{
			// Only accept the first finger.
			return;
		}

		GameObject room = RoomFromRayCast(finger.GetRay());
		if(room != null)
		{
			LogTouch("Raycast hit " + room.gameObject.name);
			activeTouchManager = GetTouchManager(room);
			if(activeTouchManager != null && (activeTouchManager.IsActive() || collectionActive))
			{
				activeTouchManager.onFingerDown(finger);
				LogTouch("OnFingerDown Active Touch Manager " + activeTouchManager.GetName());
				return;
			}

		}

		LogTouch("OnFingerDown Current Touch Manager " + currentTouchManager.GetName());
		currentTouchManager.onFingerDown(finger);
	}

	/// <summary>
	/// When the room manager from finger down handled the press, it gets the up event outside
	/// transitions and the resulting swipe is suppressed. Otherwise ignoreThisSwipe mirrors whether
	/// the current manager is active.
	/// </summary>
	public virtual void OnFingerUp(Lean.LeanFinger finger)
	{
		LogTouchEvent("OnFingerUp");
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}
		
		if(fingerCount > 0)
		{
			fingerCount --;
		}
		
		// check if we were the dragging finger, if so clean this up
		if(finger == draggingFinger)
		{
			draggingFinger = null;
			dragActive = false;
		}
		
		if(collectionActive)
		{
			collectionActive = false;
			ignoreThisSwipe = true;
		}
		
		if(activeTouchManager != null && activeTouchManager.IsActive())
		{
			if(CurrentViewMode != ViewMode.IN_TRANSITION)
			{
				activeTouchManager.onFingerUp(finger);
			}
			LogTouch("onFingerUp Active Touch Manager " + activeTouchManager.GetName());
			activeTouchManager = null;
			ignoreThisSwipe = true;
		}
		else
		{
			LogTouch("onFingerUp Current Touch Manager " + currentTouchManager.GetName());
			ignoreThisSwipe = currentTouchManager.IsActive();
			if(CurrentViewMode != ViewMode.IN_TRANSITION)
			{
				currentTouchManager.onFingerUp(finger);
			}
		}
	}

	public virtual void OnMultiTap(int fingers)
	{
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}
	}

	/// <summary>
	/// A drag past the tap threshold claims the camera for this component: dragActive is set, the
	/// mode becomes HOTEL and touch handling switches here. It does not interrupt a transition or
	/// an active manager.
	/// </summary>
	public virtual void OnSoloDrag(Vector2 delta)
	{
		LogTouchEvent("OnSoloDrag");
		
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}
		
		if(draggingFinger == null)
		{
			LogTouch("No dragging finger. Ignoring.");
			// When multitouching, and both pinch and drag havent been initiated,
			// a solo drag can take control despite not being the dragging finger, Bail on this.
			return;
		}
		
		// Using pinch/drag threshold to differenciate Tap from drag
		if(draggingFinger.TotalDeltaMagnitude < theThresholdBetweenTapAndDrag)
		{
			LogTouch("Bailing. "+draggingFinger.TotalDeltaMagnitude + " < "+theThresholdBetweenTapAndDrag);
			return;
		}
		
		if(CurrentViewMode == ViewMode.IN_TRANSITION)
		{
			LogTouch("Transition kill!");
			return;
		}
		
		if(currentTouchManager.IsActive())
		{
			LogTouch("SoloDrag Current Touch Manager "+currentTouchManager.GetName());
			return;
		}
		LogTouch("Should be setting current touch manager to self");
		dragActive = true;
		CurrentViewMode = ViewMode.HOTEL;
		SwitchToTouchManager(this.gameObject);
	}

	/// <summary>
	/// Same as OnSoloDrag, except that a running transition is killed when KillCurrentTransitions
	/// allows it.
	/// </summary>
	public virtual void OnMultiDrag(Vector2 delta)
	{
		LogTouchEvent("OnMultiDrag");
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}
		
		if(draggingFinger == null)
		{
			LogTouch("No dragging finger. Ignoring.");
			// When multitouching, and both pinch and drag havent been initiated,
			// a solo drag can take control despite not being the dragging finger, Bail on this.
			return;
		}
		
		// Using pinch/drag threshold to differenciate Tap from drag
		if(draggingFinger.TotalDeltaMagnitude < theThresholdBetweenTapAndDrag)
		{
			LogTouch("Bailing. "+draggingFinger.TotalDeltaMagnitude + " < "+theThresholdBetweenTapAndDrag);
			return;
		}
		
		if(CurrentViewMode == ViewMode.IN_TRANSITION)
		{
			LogTouch("Transition kill!");
			if(!KillCurrentTransitions())
			{
				return;
			}
		}
		
		if(currentTouchManager.IsActive())
		{
			LogTouch("SoloDrag Current Touch Manager "+currentTouchManager.GetName());
			return;
		}
		LogTouch("Should be setting current touch manager to self");
		dragActive = true;
		CurrentViewMode = ViewMode.HOTEL;
		SwitchToTouchManager(this.gameObject);
	}

	/// <summary>
	/// Only hands touch handling back to this component; the zoom itself is computed in
	/// TouchLateUpdate from LeanTouch.PinchScale.
	/// </summary>
	public virtual void OnPinch(float pinchScale)
	{
		LogTouchEvent("OnPinch");
		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}
		
		if(ignorePinchZoom)
		{
			LogTouch("Ignore pinch zoom is active. Bailing!");
			return;
		}

		if(currentTouchManager.IsActive())
		{
			return;
		}
		
		if(CurrentViewMode == ViewMode.IN_TRANSITION)
		{
			LogTouch("Transition kill!");
			return;
		}
				
		SwitchToTouchManager(this.gameObject);
	}

	/// <summary>
	/// A tap acts only outside GUI, in HOTEL mode, with one finger down, as a single tap, and while
	/// no manager is active. Tappables are tested before rooms.
	/// </summary>
	public virtual void OnFingerTap(Lean.LeanFinger finger)
	{
		LogTouchEvent("Finger Tap");

		// Ensure the gesture did not happen over a Gui Element.
		if(finger.StartedOverGui)
		{
			return;
		}

		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}

		if(ignoreThisTap || collectionActive)
		{
			LogTouch("Ignoring tap");
			ignoreThisTap = false;
			return;
		}
		
		if(CurrentViewMode != ViewMode.HOTEL)
		{
			return;
		}

		if(Lean.LeanTouch.Fingers.Count > 1)
		{
			return;
		}

		if(finger.TapCount == 1 && !currentTouchManager.IsActive())
		{
			Ray ray = finger.GetRay();
			int tappableCount = m_Tappables.Count;
			for (int i = 0; tappableCount > i; i++)
			{
				ITappableGameObject obj = m_Tappables[i];

				if(obj == null) { continue; }

				if(obj.Raycast(ray))
				{
					if(!IsTransitionAllowed(obj.gameObject))
					{
						return;
					}
					obj.Tap();
					ignoreThisTap = false;
					return;
				}
			}

			GameObject room = RoomFromRayCast(ray);
			if(room != null)
			{
				if(!IsTransitionAllowed(room))
				{
					return;
				}
				TransitionRoomView(room);
			}
		}
	}

	/// <summary>
	/// An empty key allows everything. Otherwise the object itself, not its children, must carry a
	/// matching target; a refusal dispatches TRANSITION_NOT_ALLOWED.
	/// </summary>
	private bool IsTransitionAllowed(GameObject go)
	{
		if(TransitionKey != string.Empty)
		{
			// transition only happens for this tutorial
			TutorialTransitionTarget[] targets = go.GetComponents<TutorialTransitionTarget>();
			List<string> checkedTargets = new List<string>();
			foreach(TutorialTransitionTarget target in targets)
			{
				if(target != null && target.targetName == TransitionKey)
				{
					return true;
				}
				checkedTargets.Add(target.targetName);
			}
			Debug.Log("Transition not allowed. Targets checked: " + string.Join(", ", checkedTargets.ToArray()) + " current key: " + TransitionKey);
			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.TRANSITION_NOT_ALLOWED);
			return false;
		}

		// transition happens as usual
		return true;
	}

	/// <summary>
	/// Turns a finished one-finger swipe into camera velocity. While a pinch zoom is flagged,
	/// swipes are dropped until fingerCount reaches zero.
	/// </summary>
	public virtual void OnFingerSwipe(Lean.LeanFinger finger)
	{
		LogTouchEvent("Swipe");

		if(ignoreGestures)
		{
			LogTouch("Ignore Gestures is active. Bailing!");
			return;
		}

		// Swipes are triggered when a finger lifts up which may not be the dragging finger or
		// the intiating touch, so they are allowed to wait as long as we are still in transition.
		if(ignoreThisSwipe)
		{
			LogTouch("Ignoring Swipe");
			ignoreThisSwipe = false;
			return;
		}

		if(didPinchZoom)
		{
			if(fingerCount == 0)
			{
				didPinchZoom = false;
			}
			return;
		}

		if(CurrentViewMode == ViewMode.IN_TRANSITION) {return;}							
		if(currentTouchManager.IsActive()){return;}										
		if(fingerCount > 1){return;}
								
			dragActive = false;
			Lean.LeanFinger.Snapshot touchStart = finger.Snapshots[0];
			Lean.LeanFinger.Snapshot touchEnd = finger.Snapshots[finger.Snapshots.Count - 1];
			Vector3 startPosInCamera = touchStart.GetWorldPosition(-m_HotelCamera.transform.position.z);
			Vector3 endPosInCamera = touchEnd.GetWorldPosition(-m_HotelCamera.transform.position.z);
			
			float dist = (endPosInCamera - startPosInCamera).magnitude;
			// Example: world start (0,0) and end (3,4) over 0.25 s give dist 5 and speed 20.
			float time = touchEnd.Age - touchStart.Age;
			// If the snapshots share an age, time is 0 and dist / time is infinite, or NaN when
			// dist is also 0. Both are rejected here.
			float speed = dist/time;
			if(float.IsInfinity(speed) || float.IsNegativeInfinity(speed) || float.IsNaN(speed))
			{
				LogTouch("Failed speed calculation, dist " + dist + " time " + time);
				return;
			}
			// Direction comes from the screen-space swipe and magnitude from the world-space
			// speed.
			Vector2 scaledSwipeDelta = finger.ScaledSwipeDelta.normalized * speed;

			CameraHelper camHelper = m_HotelCamera.GetComponentInChildren<CameraHelper>();
			if(camHelper != null)
			{
				if(lockHorizonAxis)
				{
					scaledSwipeDelta.x = 0;
				}
				// Negated so the camera moves opposite the swipe, keeping the content moving with
				// the finger.
				camHelper.velocity = new Vector3(-scaledSwipeDelta.x, -scaledSwipeDelta.y, 0);
				LogTouch("Swipe vel: " + camHelper.velocity + " drag " + camHelper.drag);
			}
	}

	/// <summary>
	/// Another manager gets TouchUpdate every frame; this component's own TouchUpdate runs whenever
	/// the current manager is inactive.
	/// </summary>
	protected virtual void Update()
	{
		if(this != currentTouchManager)
		{
			currentTouchManager.TouchUpdate();
		}
		if(currentTouchManager.IsActive() == false)
		{
			TouchUpdate();
		}
	}

	/// <summary>
	/// The hotel camera moves only when this component is the current manager and no collection is
	/// running. The two flags and draggingFingerValid record what ran this frame.
	/// </summary>
	protected virtual void LateUpdate()
	{
		touchLateUpdateForward = false;
		touchLateUpdate = false;
		draggingFingerValid = draggingFinger != null; 
		if(this != currentTouchManager)
		{
			currentTouchManager.TouchLateUpdate();
			touchLateUpdateForward = true;
		}
		else if(currentTouchManager.IsActive() == false && !collectionActive)
		{
			TouchLateUpdate();
			touchLateUpdate = true;
		}
	}
	#endregion

  /// <summary>
  /// True while the dark fade renderer is shown.
  /// </summary>
  public bool IsRoomFadeActive()
  {
	if( null != fadeDarkRenderer && fadeDarkRenderer.enabled)
	{
	  return true;
	}
	return false;
  }

	public string GetName()
	{
		if(null != gameObject)
		{
			return gameObject.name;
		}
		return null;
	}

	/// <summary>
	/// Always inactive, so handlers that defer to an active current manager fall through to hotel
	/// handling when this component is current.
	/// </summary>
	public bool IsActive()
	{
		return false;
	}

	public void StartHandlingTouches()
	{
	}

	public void StopHandlingTouches()
	{
	}

	public void onFingerDown(Lean.LeanFinger finger)
	{
	}

	public void onFingerUp(Lean.LeanFinger finger)
	{
	}

	public void TouchUpdate()
	{
	}

	/// <summary>
	/// Builds the next hotel camera position from finger centers projected onto the z = 0 plane,
	/// then passes it to CameraHelper.UpdatePosition.
	/// </summary>
	public virtual void TouchLateUpdate()
	{
		if( null != m_HotelCamera && CurrentViewMode != ViewMode.IN_TRANSITION)
		{
			Vector3 cameraPos = m_HotelCamera.transform.position;

			Vector3 currentFingerPos, lastFingerPos;

			currentFingerPos = GetZPlaneWorldPosForTouch(Lean.LeanTouch.GetCenterOfFingers());
			lastFingerPos = GetZPlaneWorldPosForTouch(Lean.LeanTouch.GetLastCenterOfFingers());

			if(ignorePinchZoom == false)
			{
				// PINCH ZOOMING | Zooming towards the finger center pos
				Vector3 delta = cameraPos - currentFingerPos;

				// Used to differenciate between pinch and possible drag
				float zoomThreshold = didPinchZoom ? 0.005f : 0.03f;
				if(Mathf.Abs(Lean.LeanTouch.PinchScale -1.0f) > zoomThreshold)
				{
					if(fingerCount > 1)
					{
						didPinchZoom = true;
						// Example: camera at z -40 over a finger point at z 0 with PinchScale 1.25
						// gives delta.z -32, moving the camera in.
						delta /= Lean.LeanTouch.PinchScale;

						// Scaling the whole delta keeps the camera on its line through the finger
						// point. Example: maxZoom 70 with -delta.z 80 scales delta by 0.875.
						if(-delta.z > maxZoom)
							delta *= maxZoom/-delta.z;

						if(-delta.z < minZoom)
							delta *= minZoom/-delta.z;

						cameraPos = currentFingerPos + delta;
					}
				}
			}			

			// DRAGGING | Subtract the finger drag amount from position
			if(dragActive)
			{	
				// Subtracting the world-space movement of the finger center keeps the point under
				// the fingers in place.
				Vector3 dragAmount = currentFingerPos - lastFingerPos;
				
				cameraPos.x -= dragAmount.x;
				cameraPos.y -= dragAmount.y;

				if(lockHorizonAxis)
				{
					cameraPos.x = 0;
				}
			}

			// the camera is tracking a particular move, override both x and y
			if(cameraTrackTarget != null)
			{
				cameraPos.x = cameraTrackTarget.transform.position.x;
				cameraPos.y = cameraTrackTarget.transform.position.y;
			}

			CameraHelper camHelper = m_HotelCamera.GetComponent<CameraHelper>();
			if(camHelper)
			{
				camHelper.UpdatePosition(cameraPos);
			}
		}

		// Clears the pinch flag once every finger has lifted, restoring the larger threshold for
		// the next pinch.
		if(fingerCount == 0 && didPinchZoom)
		{							
			didPinchZoom = false;
		}
	}

	/// <summary>
	/// Casts a ray from the camera through the screen point onto the plane z = 0 and uses the hit
	/// distance as the depth for ScreenToWorldPoint. When the ray misses, the point one unit in
	/// front of the camera is returned.
	/// </summary>
	private Vector3 GetZPlaneWorldPosForTouch(Vector2 touchPos)
	{
		Vector3 p1 = new Vector3(touchPos.x, touchPos.y, 1.0f);
		Vector3 worldPos = m_HotelCamera.ScreenToWorldPoint(p1);
		Vector3 camPos = m_HotelCamera.transform.position;

		Ray ray = new Ray(camPos, worldPos-camPos);
		Plane plane = new Plane(Vector3.back, Vector3.zero);
		float dist = 1.0f;
		if(plane.Raycast(ray, out dist))
		{
			p1.z = dist;
			worldPos = m_HotelCamera.ScreenToWorldPoint(p1);
		}

		return worldPos;
	}

	#region logging
	/// <summary>
	/// Debug state set in LateUpdate.
	/// </summary>
	public bool draggingFingerValid;

	/// <summary>
	/// Event names and detail messages are logged only when their flag is on.
	/// </summary>
	public bool logTouchEventsToConsole = false;
	public bool logTouchInfoToConsole = false;
	public bool touchLateUpdateForward;
	public bool touchLateUpdate;

	void LogTouchEvent(string msg)
	{
		if(logTouchEventsToConsole)
			Debug.Log(msg);
	}

	void LogTouch(string msg)
	{
		if(logTouchInfoToConsole)
			Debug.Log(msg);
	}
	#endregion
}
