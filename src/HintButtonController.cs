/*
 * Drives the on-screen hint button. It slides in when HintSystem announces a pending hint and
 * slides out when that hint is invalidated or the button is clicked. A click presents either a
 * specifically queued hint or the pending one. Start records the designer-placed position as the
 * shown position, parks the button at x 0 and deactivates it, while a looping alpha pulse runs.
 * currentlyVisible remembers whether a hint is on offer, so HUD visibility changes can hide and
 * then restore the button.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(RectTransform))]
public class HintButtonController : MonoBehaviour
{
	/// <summary>
	/// Set by the latest Awake, and cleared on destroy only if this object is still that instance.
	/// </summary>
	static public HintButtonController instance { get; private set; }
	[SerializeField]
	UnityEngine.UI.Image pulse;

	bool currentlyVisible;
	bool hintQueued;
	int hintId;
	Vector2 showPos;

	private void OnDestroy()
	{
		if (this == instance)
		{
			instance = null;
		}
		// The HintSystem events are static, so they must be unhooked here or they would keep
		// calling into a destroyed button.
		HintSystem.HintAvailable -= onHintAvailable;
		HintSystem.HintInvalidated -= onHintRemoved;
		if (HUDElementsVisibilityManager.Instance != null)
		{
			HUDElementsVisibilityManager.Instance.VisibilityChanged -= onVisibilityChanged;
		}
	}

	void Awake()
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		HintSystem.HintAvailable += onHintAvailable;
		HintSystem.HintInvalidated += onHintRemoved;

		HUDElementsVisibilityManager.Instance.VisibilityChanged += onVisibilityChanged;

		RectTransform myRect = GetComponent<RectTransform>();
		showPos = myRect.anchoredPosition;
		Vector2 hidePos = showPos; 
		hidePos.x = 0;
		myRect.anchoredPosition = hidePos;

		// The subscriptions made above stay in place while the object is inactive, so a later hint
		// can reactivate the button.
		gameObject.SetActive( false );

		Color pulseColor = pulse.color;
		pulseColor.a = 0.066666667f;
		// Fades the pulse to this alpha and back without end, because -1 loops with Yoyo
		// ping-pongs indefinitely.
		pulse.DOColor( pulseColor, 0.75f ).SetEase(Ease.OutCubic).SetLoops(-1, LoopType.Yoyo);
	}

	void onVisibilityChanged( HUDElementsVisibilityManager.VisibilityMode mode )
	{
		if( mode == HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE )
		{
			// Brings the button back only if a hint is still on offer.
			gameObject.SetActive(currentlyVisible);
		}
		else
		{
			gameObject.SetActive(false);
		}

	}
	
	void onHintAvailable()
	{
		// Set even when the HUD mode blocks showing, so a later switch to ALL_VISIBLE reactivates
		// the button.
		currentlyVisible = true;

		HUDElementsVisibilityManager.VisibilityMode mode = HUDElementsVisibilityManager.Instance.GetHUDElementsVisibilityMode();

		if( mode == HUDElementsVisibilityManager.VisibilityMode.ALL_VISIBLE )
		{
			Show ();
			var hint = HintSystem.PendingHint;
			if (hint != null && hint.formatter != null) {
				GameTracker.TrackHint (ProgressionModel.Instance.currentLevel, hint.id.ToString(), hint.formatter.GetTextKey() );
			}
		}
		else
		{
			Debug.Log("HUD Visibility " + mode + " is unsuitable for showing hints");
		}
	}

	void Show()
	{
		RectTransform myRect = gameObject.GetComponent<RectTransform>();
		// Snaps to x 0 so the slide always starts from the same place before tweening to the saved
		// position.
		myRect.anchoredPosition = new Vector2(0, myRect.anchoredPosition.y);
		gameObject.SetActive(currentlyVisible);
		myRect.DOAnchorPos( showPos, 0.75f, false).SetEase(Ease.InBack).OnComplete( () => {
			TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HINTBUTTON_APPEARED);

			myRect.anchoredPosition = showPos;
		});
	}

	public void ShowWithHintId( int hintId)
	{
		this.hintId = hintId;
		currentlyVisible = true;
		hintQueued = true;
		gameObject.SetActive(true);
	}

	void onHintRemoved()
	{
		Hide ();
	}

	void Hide()
	{
		RectTransform button = GetComponent<RectTransform>();
		Vector2 fromPos = button.anchoredPosition;
		Vector2 toPos = button.anchoredPosition;
		toPos.x = 1f;
		gameObject.SetActive(true);
		// After the slide out, the button is deactivated and moved back to where the slide began,
		// leaving it ready for the next Show.
		button.DOAnchorPos( toPos, 0.75f, false).SetEase(Ease.InBack).OnComplete( () => {
			currentlyVisible = false;
			this.gameObject.SetActive(currentlyVisible);
			
			button.anchoredPosition = fromPos;
		});
	}

	public void onClicked()
	{
		Hide ();
		// A positive hintId means ShowWithHintId queued a specific hint. It is reset to 0 so that
		// later clicks fall back to the pending hint.
		if (0 < this.hintId) {
			HintSystem.ShowHintById( this.hintId );
			this.hintId = 0;
		}
		else {
			HintSystem.ShowHint();
		}
	}

	void Update() 
	{
		// Shows a queued hint only once no popup is open, checking again each frame until then.
		if( 0 < hintId && hintQueued )
		{
			if (PopUpController.Instance.PopupIsActive)
				return;

			hintQueued = false;
			Show();
		}
	}
}
