/*
 * Runs a bellhop's room-service delivery. DeliverOrder shows a "Right Away!" bubble and a platter,
 * then sends the character along its navigation to the room's waypoint. Reaching that waypoint
 * clears the held sprite and pauses navigation for roomServingDelay, then raises DeliveryCompleted
 * and resumes. When navigation completes, the bellhop is reset and ReturnedToLobby fires. Start
 * must run before DeliverOrder, because it creates the speech bubble and dialogue controller that
 * DeliverOrder uses.
 */
using UnityEngine;
using DG.Tweening;

public class BellhopController : MonoBehaviour, IconCanvasElement {

	[SerializeField] GameObject bellhop;
	[SerializeField] Waypoint startingWaypoint;

	[SerializeField] Sprite platter;
	[SerializeField] Sprite mysterybox;

	[SerializeField] SpriteRenderer itemheld;

	[SerializeField] GameObject orderReadyIndicator;
	[SerializeField] GameObject SpeechBubblePrefab;
	[SerializeField] Transform SpeechBubbleAnchor;

	private GameObject speechBubble;
	private DialogueController dialogueController;

	[SerializeField] CharacterNavigation navigation;

	private Waypoint servingWaypoint;

	/// <summary>
	/// Both events start with an empty handler, so invoking them with no subscribers does not
	/// throw.
	/// </summary>
	public event System.Action DeliveryCompleted = () => {};
	public event System.Action ReturnedToLobby = () => {};

	/// <summary>
	/// Seconds the bellhop stays paused at the room. DeliverOrder also adds it to the time it
	/// returns.
	/// </summary>
	private float roomServingDelay = 1.5f;

	/// <summary>
	/// Creates the speech bubble hidden, registers it with the icon manager, and hooks the
	/// navigation callbacks. Subscribing here means each instance handles only its own navigation
	/// events.
	/// </summary>
	public void Start () {
		itemheld.gameObject.SetActive (false);

		if(SpeechBubblePrefab != null) {
			speechBubble = (GameObject) Instantiate(SpeechBubblePrefab, Vector3.zero, Quaternion.identity);
			dialogueController = speechBubble.GetComponent<DialogueController>();
			if(dialogueController != null) {
				dialogueController.SetState(DialogueController.DialogueState.NONE);
				dialogueController.anchorTransform = SpeechBubbleAnchor.transform;
			}
			
			if(speechBubble != null) {
				var image = speechBubble.GetComponent<UnityEngine.UI.Image>();
				image.raycastTarget = false;

				ResourceIconsManager.Instance.AddElement(this);
				speechBubble.SetActive(false);

			}
		}

		var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer)
		{
			var sprite = spriteRenderer.sprite;
			if (sprite)
			{
				Debug.Log ("Bellhop sprite bounds are c " + sprite.bounds.center + " e " + sprite.bounds.extents);
			}
		}

		orderReadyIndicator.SetActive (false);

		navigation.ReachedWayPoint += onWaypoint;
		navigation.OnComplete += ReturnToLobby;
	}

	public Vector3 GetAnchorPosition() {
		return SpeechBubbleAnchor.transform.position;
	}
	
	public Transform GetTransform() {
		return speechBubble.transform;
	}

	public float GetScaleMultiplier() {
		return 1.0f;
	}

	/// <summary>
	/// Returns the value from NavigateTo plus the 1.5 s serving pause; if NavigateTo returns 4, the
	/// result is 5.5. servingWaypoint is stored so onWaypoint can recognise the destination.
	/// </summary>
	public float DeliverOrder(Waypoint waypoint) {
		speechBubble.SetActive(true);

        orderReadyIndicator.SetActive (false);

        dialogueController.ShowMessage("Right Away!");
		
		itemheld.gameObject.SetActive (true);
		itemheld.sprite = this.platter;

		// Invoke looks up the method by its string name, so renaming dismissSpeechBubble silently
		// stops the bubble from hiding.
		Invoke("dismissSpeechBubble", 2.0f);

		servingWaypoint = waypoint;

		return navigation.NavigateTo(waypoint, true) + roomServingDelay;

	}

	/// <summary>
	/// Shrinks the bellhop's sprite to zero, then tweens it back to its original scale with an
	/// elastic ease over 0.5 s, jumping 0.05 s into the tween so it starts just past zero.
	/// </summary>
	void PunchBellHop()
	{
		var spriteRenderer = bellhop.GetComponentInChildren<SpriteRenderer>();
		var spriteGo = spriteRenderer.gameObject;

		var scale = spriteGo.transform.localScale;
		spriteGo.transform.localScale = Vector3.zero;
		spriteGo.transform.DOScale(scale, 0.5f).SetEase(Ease.OutElastic, 1).Goto(0.05f,true);
	}

	void dismissSpeechBubble() {
		speechBubble.SetActive(false);
	}

	/// <summary>
	/// Runs roomServingDelay seconds after the room is reached; unpausing lets navigation carry on
	/// to its end, which triggers ReturnToLobby.
	/// </summary>
	void StartHeadingBackToLobby ()
	{
		DeliveryCompleted ();
		navigation.Paused = false;
	}
	
	/// <summary>
	/// Other waypoints along the route are ignored; only the stored destination triggers the
	/// hand-off and pause.
	/// </summary>
	void onWaypoint (Waypoint wp) {
		if (wp == servingWaypoint) {
			swapItemHeld();
			navigation.Paused = true;
			Invoke ("StartHeadingBackToLobby",roomServingDelay);
		}

	}
	
	void swapItemHeld () {
        itemheld.sprite = null;
	}

	/// <summary>
	/// Clearing servingWaypoint stops later waypoint callbacks from matching a finished delivery.
	/// </summary>
	void ReturnToLobby () {
		bellhop.transform.rotation = Quaternion.identity;
		itemheld.gameObject.SetActive (false);
		servingWaypoint = null;

		ReturnedToLobby ();
	}
}
