using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using TransformExtensions;



/// <summary>
/// Tutorial hand pointer 2 d controller.
/// - Handles logic for 
///   - pointing
///   - dragging
/// </summary>
[RequireComponent(typeof(Animator), typeof(RectTransform))]
public class TutorialHandPointer2DController : MonoBehaviour {

	[SerializeField]
	private RectTransform m_AnchorTransform;
	
	public	RectTransform debugStartDrag;
	public	Transform debugEndDrag;

	[SerializeField]
	private AnimatorOverrideController m_DragAndDropController;

	[SerializeField]
	private Image m_FingerImage;

	[SerializeField]
	private Vector3 m_FingerOffset;
	
	private Transform m_Target;
	private Animator m_Animator;
	private RectTransform m_RectTransform;

	private RuntimeAnimatorController m_DefaultController;
	private Camera m_WorldCamera;
	private Camera m_RoomCamera;
	
	private Sequence m_DragSequence;

	private RectTransform m_CanvasRect;
	private int m_LayerUI;
	private bool m_TargetHidden;

	/// <summary>
	/// The ?? test on a UnityEngine.Object skips Unity's destroyed-object check, so a destroyed
	/// cached component is returned as is.
	/// </summary>
	public Animator animator { get { return m_Animator ?? ( m_Animator = GetComponent<Animator>() ); } }
	public RectTransform rectTransform { get { return m_RectTransform ?? ( m_RectTransform = GetComponent<RectTransform>() ); } }

	private void Awake()
	{
		// Kept so ResetController can undo a custom or drag-and-drop controller.
		m_DefaultController = animator.runtimeAnimatorController;
	}
	
	private void OnDisable()
	{
		Hide(false);
	}

	/// <summary>
	/// Initialize the specified worldCamera and roomCamera.
	/// </summary>
	/// <param name="worldCamera">World camera.</param>
	/// <param name="roomCamera">Room camera.</param>
	public void Initialize(Camera worldCamera, Camera roomCamera)
	{
		m_WorldCamera = worldCamera;
		m_RoomCamera = roomCamera;
		
		Canvas canvas = GetComponentInParent<Canvas>();
		m_CanvasRect = canvas.transform as RectTransform;
		// Targets on this layer are taken as already in screen space and are not projected through
		// a camera.
		m_LayerUI = LayerMask.NameToLayer("UI");
	}

	private Camera GetActiveCamera()
	{
		switch( HotelTouchManager.Instance.CurrentViewMode )
		{
		case HotelTouchManager.ViewMode.ROOM:
			return m_RoomCamera;
		case HotelTouchManager.ViewMode.HOTEL:
		default:
			return m_WorldCamera;
		}
	}

	/// <summary>
	/// Show the pointer using a rect transform as reference
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="hideFinger">If set to <c>true</c> hide the finger image.</param>
	public void Show( RectTransform target, Vector2 offset,FlipDir flip, bool hideFinger = false)
	{
		Reset();
		m_Target = target;
		if(null == m_Target)
		{
			Hide(false);
			return;
		}
		// A RectTransform's world position is used straight as a screen point, which fits a
		// screen-space overlay canvas.
		ShowWithScreenPoint( m_Target.position, offset, flip, hideFinger);
	}

	/// <summary>
	/// Show the pointer on the specified world target
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="hideFinger">If set to <c>true</c> hide finger.</param>
	public void ShowForWorldTarget(Transform worldTarget, Vector2 offset,FlipDir flip, bool hideFinger = false)
	{
		Reset();
		m_Target = worldTarget;

		Camera camera = GetActiveCamera();
		if(null == m_Target || null == camera)
		{
			// Hidden instantly here, unlike the animated hide used for a missing RectTransform
			// target.
			Hide(true);
			return;
		}
		Vector3 screenPoint = camera.WorldToScreenPoint(worldTarget.position);
		ShowWithScreenPoint(screenPoint, offset, flip, hideFinger);
	}

	/// <summary>
	/// Shows at screen-space coordinates
	/// </summary>
	/// <param name="screenPoint">Screen point.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="flip">Flip.</param>
	/// <param name="hideFinger">If set to <c>true</c> hide finger.</param>
	/// <remarks>Flipping</remarks>
	public void ShowWithScreenPoint(Vector3 screenPoint, Vector2 offset, FlipDir flip, bool hideFinger = false)
	{
		// This offset is later multiplied by the canvas scale while following the target in
		// Update.
		m_FingerOffset = offset;
		rectTransform.position = screenPoint;
		
		/// Flipping
		switch( flip )
		{
		case FlipDir.Left:
			rectTransform.SetLocalScaleX(-1f);
			break;
		case FlipDir.Right:
			rectTransform.SetLocalScaleX(1f);
			break;
		default:
		case FlipDir.Auto:
			// Auto flip: left of the anchor keeps positive scale, else mirrors, e.g.
			// anchoredPosition.x = -50 gives 1, 50 gives -1.
			bool leftOfAnchor = 0f > rectTransform.anchoredPosition.x;
			float newX = Mathf.Abs(rectTransform.localScale.x);
			newX = leftOfAnchor ? newX : -newX;
			rectTransform.SetLocalScaleX( newX );
			break;
		}

		animator.enabled = true;
		ResetAllTriggers();
		m_FingerImage.enabled = !hideFinger;
		// Drawn last among its siblings so the hand appears above the other UI.
		rectTransform.SetAsLastSibling();
		animator.SetTrigger("show");
	}
	
	public void ShowWithCustomController(RectTransform target, AnimatorOverrideController controller)
	{
		if(null == controller)
		{
			return;
		}
		
		Reset();
		m_Target = target;
		if(null == m_Target)
		{
			Hide(false);
			return;
		}
		rectTransform.position = m_Target.position;
		
		float newX = Mathf.Abs(rectTransform.localScale.x);
		rectTransform.SetLocalScaleX(newX);
		
		animator.runtimeAnimatorController = controller;
		animator.enabled = true;
		ResetAllTriggers();
		animator.SetTrigger("custom");
	}

	public void ShowDragAndDrop(RectTransform from, RectTransform[] targets, float duration)
	{
		// Each target's position is taken once here; targets moving later are not followed. Null
		// entries throw.
		Vector3[] targetsPos = targets.Select((x)=> { return x.position; }).ToArray();
		ShowDragAndDrop(from, targetsPos, duration);
	}

	public void ShowDragAndDrop(RectTransform from, Transform target, float duration)
	{
		Camera camera = GetActiveCamera();
		if(null == camera)
		{
			Debug.LogWarning("Missing camera.");
			return;
		}
		Vector3 screenPoint = camera.WorldToScreenPoint(target.position);
		// z is cleared so the world-to-screen depth does not move the anchor in depth.
		screenPoint.z = 0;
		
		ShowDragAndDrop(from, new Vector3[] { screenPoint }, duration);
	}

	protected void ShowDragAndDrop(RectTransform from, Vector3[] endPositions, float duration)
	{
		Reset();
		// Triggers are reset before the drag controller is swapped in.
		ResetAllTriggers();
		
		animator.runtimeAnimatorController = m_DragAndDropController;
		animator.enabled = true;
		rectTransform.position = from.position;
		
		/// Let hand look like a click, just wait a moment before starting dragging.
		m_DragSequence = DOTween.Sequence()
								.SetLoops(-1)
								.AppendCallback( OnDragStart )
								.AppendInterval(0.7f);
		
		foreach( Vector3 endPosition in endPositions )
		{
			// Only the anchor moves; Reset puts it back at zero before the next cycle of a new
			// gesture.
			m_DragSequence.Append( m_AnchorTransform.DOMove(endPosition, duration).SetEase(Ease.InSine) );
		}
		
		m_DragSequence.AppendCallback( OnDragEnd ).AppendInterval(1).Play();
	}

	private void OnDragStart()
	{
		animator.Play("custom", 0, 0);
		animator.speed = 1;
	}

	private void OnDragEnd()
	{
		animator.Play("custom", 0, 0);
		// Speed 0 freezes the hand on the first frame of "custom" until OnDragStart sets it back
		// to 1.
		animator.speed = 0;
	}

	public void KillDragSequence()
	{
		if(null != m_DragSequence)
		{
			m_DragSequence.Kill();
			m_DragSequence = null;
		}
	}

	public void Reset(bool defaultPosition = true)
	{
		KillDragSequence();
		animator.speed = 1;
		
		m_Target = null;
		m_TargetHidden = false;
		if(defaultPosition)
		{
			ResetAnchor();
		}
	}

	public void ResetAnchor()
	{
		m_AnchorTransform.anchoredPosition = Vector2.zero;
	}

	public void ResetController()
	{
		animator.runtimeAnimatorController = m_DefaultController;
	}
	
	/// <summary>
	/// Hide pointer
	/// </summary>
	/// <param name="instant">If set to <c>true</c> disappear instantly, no transition</param>
	public void Hide( bool instant )
	{
		ResetAllTriggers();
		// Passing false keeps the anchor where the drag left it while the hide plays.
		Reset(false);
		
		/// Not visible? then don't do anything.
		if(false == animator.isInitialized)
		{
			return;
		}

		if(instant)
		{
			animator.Play("hidden", 0, 0);
		}else
		{
			animator.SetTrigger("hide");
		}
	}
	
	private void ResetAllTriggers()
	{
		if(false == animator.isInitialized)
		{
			return;
		}
		animator.ResetTrigger("custom");
		animator.ResetTrigger("hide");
		animator.ResetTrigger("show");
	}
	
	private void UpdateFollowTargetForPointing()
	{
		if(null == m_Target)
		{
			return;
		}

		// While a drag sequence runs, the tween owns the motion, so following is skipped.
		if(null != m_DragSequence)
		{
			return;
		}

		bool targetActiveFlag = m_Target.gameObject.activeInHierarchy;
		// Hides or resumes the pointer as the target leaves or returns to the hierarchy; this
		// compares with whether the pointer was last hidden for the target.
		if(targetActiveFlag == m_TargetHidden)
		{
			m_TargetHidden = !targetActiveFlag;
			if(!targetActiveFlag)
			{
				HidePause(true);
			}else
			{
				HidePause(false);
			}
		}
		if(!m_FingerImage.enabled)
		{
			return;
		}

		Vector3 targetPos = m_Target.position;
		if(m_LayerUI != m_Target.gameObject.layer)
		{
			Camera camera = GetActiveCamera();
			if(camera)
			{
				targetPos = camera.WorldToScreenPoint( targetPos );
			}
		}
		// The offset is in canvas units and is scaled to screen pixels; without a canvas the scale
		// is 1.
		float extraOffsetScale = m_CanvasRect ? m_CanvasRect.localScale.x : 1;
		rectTransform.position = targetPos + m_FingerOffset * extraOffsetScale;
	}

	void Update()
	{
		UpdateFollowTargetForPointing();
	}

	#region methods to hide the fingers
	/// <summary>
	/// Pause showing the fingers animation
	/// </summary>
	/// <param name="value">If set to <c>true</c> then it will hide and pause the fingers animation,
	/// if set to false then continues playing the animation</param>
	public void HidePause( bool value )
	{
		if (value) {
			ResetAllTriggers ();
			if (false == animator.isInitialized) {
				return; 
			}
			animator.Play ("hidden", 0, 0);
		} else {			
			// Resuming plays "show" from its start without the initialized check used when hiding.
			animator.Play ("show", 0, 0);
		}
	}
	#endregion

	[Button]
	private void DebugShowDragDrop()
	{
		ShowDragAndDrop(debugStartDrag, debugEndDrag, 1.5f);
	}
}
