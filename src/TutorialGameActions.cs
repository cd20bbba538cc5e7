/*
 * Provides static tutorial helpers built around one scene instance that registers itself in Awake.
 * Initialize replays the cover animations for areas whose saved flags say they are already
 * uncovered, then sets up both hand pointers. The other helpers forward to HotelTouchManager,
 * BackdropController, the game loop or the pointer controllers. The pointer helpers quietly do
 * nothing when the instance or the pointer is missing, while the visit helpers log a warning. The
 * camera and gesture helpers use HotelTouchManager.Instance without checking it.
 */
using WelnoBex;
using System.Linq;
using UnityEngine;

public class TutorialGameActions : MonoBehaviour
{
	/// <summary>
	/// Set by the most recent Awake and cleared by StaticClean.
	/// </summary>
	public static TutorialGameActions Instance;
	public Animator villageCoverAnimator = null;
	public Animator basementCoverAnimator = null;
	public TutorialHandPointerController handPointer;
	public TutorialHandPointer2DController handPointerUI;

	public Camera worldCamera;
	public Camera roomCamera;

	[SerializeField]
	private GameLoop gameLoop;

	[StaticClean]
	public static void StaticClean()
	{
		Instance = null;
	}

	private void Awake() {
		Instance = this;
	}

	public void Initialize()
	{
		if(ProgressionModel.Instance.villageCloudRemoved)
		{
			PlayAnimation("village");
		}
		// PlayAnimation acts only on "village", so this call does nothing beyond logging.
		if(ProgressionModel.Instance.basementCloudRemoved)
		{
			PlayAnimation("basement");
		}
		if(handPointer)
		{
			handPointer.Initialize(ResourceIconsManager.Instance);
		}
		if(handPointerUI)
		{
			handPointerUI.Initialize(worldCamera, roomCamera);
		}
	}
	
	/// <summary>
	/// Any open popup is dismissed before the camera moves. A room-view transition ignores
	/// shouldZoom and zoomLevel; otherwise the camera pans in HOTEL view mode.
	/// </summary>
	public static void MoveCamera(GameObject target, bool transitionToRoomView, bool shouldZoom, float zoomLevel)
	{
		if(PopUpController.Instance!=null)
		{
			PopUpController.Instance.DismissPopup();
		}

		if(transitionToRoomView)
		{
			HotelTouchManager.Instance.TransitionRoomView(target, false);
		}else
		{
			HotelTouchManager.Instance.PanCameraToTarget(target.transform, shouldZoom, zoomLevel, true, HotelTouchManager.ViewMode.HOTEL);
		}
	}
	
	public static void PlayAnimation(string name)
	{
		UnityEngine.Debug.Log("Playing tutorial animation " + name);
		// Only "village" has an effect. It enables both the village and basement cover animators,
		// sets both saved flags and saves the progression at once.
		if(name == "village")
		{
			Instance.villageCoverAnimator.enabled = true;
			ProgressionModel.Instance.villageCloudRemoved = true;
			Instance.basementCoverAnimator.enabled = true;
			ProgressionModel.Instance.basementCloudRemoved = true;
			ProgressionModel.Save();
		}
	}

	/// <summary>
	/// Stores the key on the touch manager for later view transitions.
	/// </summary>
	public static void SetTransitionTargetKey(string target)
	{
		HotelTouchManager.Instance.TransitionKey = target;
	}

	public static void DisableGestures(bool disable)
	{
		HotelTouchManager.Instance.ignoreGestures = disable;
	}

	/// <summary>
	/// Returns with a warning, instead of failing, when the singleton or its game loop reference is
	/// missing.
	/// </summary>
	public static void VisitNPCHotel(bool withTransition)
	{
		if(null == Instance || null == Instance.gameLoop)
		{
			Debug.LogWarning("Missing references.");
			return;
		}
		Instance.gameLoop.VisitNPC( withTransition );
	}
	
	public static void VisitPlayerHotel(bool withTransition)
	{
		if(null == Instance || null == Instance.gameLoop)
		{
			Debug.LogWarning("Missing references.");
			return;
		}
		Instance.gameLoop.VisitSelf( withTransition );

	}

	/// <summary>
	/// Returns without any message when the instance or the UI pointer controller is missing.
	/// </summary>
	public static void ShowHandDragAndDrop(RectTransform from, RectTransform[] targets, float duration)
	{
		if(null == Instance || null == Instance.handPointerUI)
		{
			return;
		}
		Instance.handPointerUI.ShowDragAndDrop(from, targets, duration);
	}

	public static void ShowHandDragAndDrop(RectTransform from, Transform target, float duration)
	{
		if(null == Instance || null == Instance.handPointerUI)
		{
			return;
		}
		Instance.handPointerUI.ShowDragAndDrop(from, target, duration);
	}

	public static void ShowHandPointerUI(Transform worldTarget, Vector2 offset, FlipDir flip, bool hideFinger)
	{
		if(null == Instance || null == Instance.handPointerUI)
		{
			return;
		}
		Instance.handPointerUI.ShowForWorldTarget(worldTarget, offset, flip, hideFinger);
	}

	public static void ShowHandPointerUI(RectTransform target, Vector2 offset, FlipDir flip = FlipDir.Auto, bool hideFinger = false)
	{
		if(null == Instance || null == Instance.handPointerUI)
		{
			return;
		}
		Instance.handPointerUI.Show(target, offset, flip, hideFinger);
	}

	public static void HideHandPointerUI(bool instant = false)
	{
		if(null == Instance || null == Instance.handPointerUI)
		{
			return;
		}
		Instance.handPointerUI.Hide(instant);
	}

	public static void ShowHandPointer(Transform target, Vector2 offset)
	{
		if(null == Instance || null == Instance.handPointer)
		{
			return;
		}
		Instance.handPointer.Show(target, offset);
	}

	public static void HideHandPointer(bool instant = false)
	{
		if(null == Instance || null == Instance.handPointer)
		{
			return;
		}
		Instance.handPointer.Hide(instant);
	}

	/// <summary>
	/// Shows the background
	/// </summary>
	public static void ShowBackground()
	{
		BackdropController.Show();
	}

	/// <summary>
	/// Hides the background
	/// </summary>
	public static void HideBackground()
	{		
		BackdropController.Hide();
	}

	/// <summary>
	/// Renders the Specified gameobject over the backdrop
	/// </summary>
	public static void OverlayActor(GameObject actor)
	{		
		BackdropController.OverlayActor(actor);
	}

	/// <summary>
	/// Follow the specified target, keeping its position on screen
	/// </summary>
	public static void LockCameraToTarget(GameObject target)
	{
		HotelTouchManager.Instance.TrackCameraToTarget(target);
	}
	
	/// <summary>
	/// Stop tracking camera
	/// - to be used after LockCameraToTarget
	/// </summary>
	public static void UnlockCamera()
	{
		HotelTouchManager.Instance.TrackCameraToTarget(null);
	}

    //we want this, so it's more robust for changes
	// Go through all the TutorialCameraTarget entry and force unlock
	public static void ForceRoomUnlockable(string targetname)
	{
        // Takes the first active TutorialCameraTarget whose targetName matches; with no match,
        // nothing happens.
        TutorialCameraTarget target =
            FindObjectsOfType<TutorialCameraTarget>()
                .Where( (x) => { return targetname == x.targetName; } )
                .FirstOrDefault();

        if( null != target )
        {
            UnlockRoomManager unlockRoomManager = target.GetComponent<UnlockRoomManager>();
            unlockRoomManager.ForceUnlockable();
        }
    }
}
