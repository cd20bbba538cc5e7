/*
 * Keeps a static map from guest id to the live character object and routes GuestRoom check-out
 * events and taps to that instance. When a guest starts checking out, a fresh CHECKING_OUT
 * character is spawned inside a container in the guest's room, replaces the map entry, and the old
 * character destroys itself. When the guest has checked out, the entry is removed and a disabled
 * copy plays a checkout animation, destroying itself when animation event 2 fires. Each character
 * can own a speech bubble, registered with ResourceIconsManager, whose dialogue state mirrors the
 * character state.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CharacterManager : MonoBehaviour, IconCanvasElement {
	public enum CharacterState {
		CHECKING_IN,
		CHECKED_IN,
		CHECKING_OUT
	}

	private const float constScaleFraction = 0.5f;
	private const float animationDuration = 0.5f;

	// This is used to keep track of the guests in the game.
	private static Dictionary<int, CharacterManager> s_GuestCharacters = new Dictionary<int, CharacterManager>();

	CharacterState currentState = CharacterState.CHECKING_IN;
	Vector3 lastLocalScale;
	float height = 0.0f;

	private AudioSource audioSource;
	[SerializeField] private Transform SpeechBubbleAnchor;
	public GameObject SpeechBubblePrefab;
	private GameObject speechBubble;

	/// <summary>
	/// Parent object built around the character when it is spawned; when set, DestroySelf removes
	/// it instead of the character's own object.
	/// </summary>
	public GameObject container { get; private set; }

	public int GuestId;
	/// <summary>
	/// When set, the next LateUpdate clears it and calls DestroySelf.
	/// </summary>
	private bool markDestroy;

	/// <summary>
	/// Unhooks only the checking-out handler.
	/// </summary>
	[StaticClean]
	public static void StaticClean()
	{
		GuestRoom.OnGuestCheckingOut -= HandleGuestRoom_OnGuestCheckingOut;
	}

	/// <summary>
	/// Removing each handler before adding it leaves exactly one subscription, however many times
	/// StaticInit runs.
	/// </summary>
	[StaticInit(100)]
	public static void StaticInit()
	{
		s_GuestCharacters.Clear();
		GuestRoom.OnGuestCheckingOut -= HandleGuestRoom_OnGuestCheckingOut;
		GuestRoom.OnGuestCheckingOut += HandleGuestRoom_OnGuestCheckingOut;
		GuestRoom.OnGuestCheckedOut -= HandleGuestRoom_OnGuestCheckedOut;
		GuestRoom.OnGuestCheckedOut += HandleGuestRoom_OnGuestCheckedOut;
	}

	/// <summary>
	/// An unknown id only logs a warning; nothing is spawned or destroyed.
	/// </summary>
	static void HandleGuestRoom_OnGuestCheckingOut (int guestId)
	{
		CharacterManager cm = null;
		s_GuestCharacters.TryGetValue(guestId, out cm);
		if (null == cm)
		{
			Debug.LogWarning("No character with guest id = " + guestId);
			return;
		}

		cm.HandleCheckingOut();
	}
	
	static void HandleGuestRoom_OnGuestCheckedOut (int guestId)
	{
		CharacterManager cm = null;
		s_GuestCharacters.TryGetValue(guestId, out cm);
		if (null == cm)
		{
			Debug.LogWarning("No character with guest id = " + guestId);
			return;
		}
		
		cm.HandleCheckedOut();
	}

	/// <summary>
	/// Entry point for taps addressed by guest id; unknown ids are logged and ignored.
	/// </summary>
	public static void TapGuest(int guestId)
	{
		if (!s_GuestCharacters.ContainsKey(guestId))
		{
			Debug.Log("guestID=" + guestId + " is not in hotel!");
			return;
		}
		s_GuestCharacters[guestId].HandleTap();
	}

	void Awake () {
		audioSource = GetComponent<AudioSource>();
	}
	
	// Use this for initialization
	void Start () {
		// Handles a guest that was already checking out before this character started by swapping
		// it for a checkout character at once.
		if (GuestRoom.IsGuestCheckingOut(GuestId))
		{
			HandleCheckingOut();
			return;
		}
	}

	void LateUpdate()
	{
		if (markDestroy)
		{
			markDestroy = false;
			DestroySelf();
		}
	}

	/// <summary>
	/// Destroying the container also destroys the character, since the spawn methods parent the
	/// character inside it.
	/// </summary>
	public void DestroySelf()
	{
		if (container)
		{
			Destroy(container);
		}
		else
		{
			Destroy(gameObject);
		}

	}
	
	/// <summary>
	/// Unregisters from the icon manager and destroys the bubble together with the character, so no
	/// orphaned bubble stays on the canvas.
	/// </summary>
	void OnDestroy() {
		// we are destroying the character so remove its current speech bubble from the resource icon manager
		ResourceIconsManager.Instance.RemoveElement(this);

		// kill its speech bubble
		Destroy(speechBubble);
		speechBubble  = null;
	}
	
	/// <summary>
	/// Any previous container is destroyed before the new one is stored.
	/// </summary>
	public void SetContainer(GameObject _container)
	{
		if (container)
		{
			Destroy(container);
		}
		container = _container;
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
	
	public void SetCharacterState(CharacterState state) {
		currentState = state;
	}

	public CharacterState GetCharacterState()
	{
		return currentState;
	}
	
	/// <summary>
	/// The bubble is created and registered only once; later calls just show it again and refresh
	/// its state.
	/// </summary>
	public void StartDialogue() {
		if(SpeechBubblePrefab != null && speechBubble == null) {
			// instantiate if needed
			speechBubble = (GameObject) Instantiate(SpeechBubblePrefab, Vector3.zero, Quaternion.identity);
			
			// add it to the canvas (and icon manager)
			if(speechBubble != null) {
				ResourceIconsManager.Instance.AddElement(this);
			}
		}
		
		// turn it on and start the dialogue
		if (speechBubble != null)	{
			speechBubble.SetActive(true);
			RefreshDialogue ();
		}
	}
	
	public void StopDialogue() {
		if(speechBubble != null) {
			speechBubble.SetActive(false);
		}
	}
	
	/// <summary>
	/// Does nothing while the bubble is hidden. Each character state maps to the dialogue state of
	/// the same name, and the guest id, this manager and the anchor are passed on for taps and
	/// positioning.
	/// </summary>
	public void RefreshDialogue() {
		if (null != speechBubble && speechBubble.activeSelf)
		{
			DialogueController dialogueController = speechBubble.GetComponent<DialogueController>();
			if(dialogueController != null) {
				if (currentState == CharacterState.CHECKING_IN) {
                    dialogueController.SetState(DialogueController.DialogueState.CHECKING_IN);
				} else if (currentState == CharacterState.CHECKED_IN) {
					dialogueController.SetState(DialogueController.DialogueState.CHECKED_IN);
				} else if (currentState == CharacterState.CHECKING_OUT) {
					dialogueController.SetState(DialogueController.DialogueState.CHECKING_OUT);
				}
				
                dialogueController.GuestId = GuestId;
                dialogueController.characterManager = this;
				dialogueController.anchorTransform = SpeechBubbleAnchor.transform;
			}
		}
	}
	
	/// <summary>
	/// Returns early if already CHECKING_OUT. Otherwise it builds a container at local z -2.74
	/// under the guest's room, spawns the guest prefab named in GameConfig, and hands the new
	/// character the id, container and CHECKING_OUT state. The new component is disabled, so Unity
	/// never runs its Start or LateUpdate. Overwriting the map entry sends later check-out events
	/// to the new character before this one destroys itself.
	/// </summary>
	void HandleCheckingOut()
	{
		if (currentState == CharacterState.CHECKING_OUT)
		{
			return;
		}

		int guestId = GuestId;
		
		int roomId = GuestRoom.RoomIdforGuest(guestId);
		IRoomController roomController = HotelManager.Instance.GetRoomControllerById(roomId);
		if (roomController == null) {
			Debug.LogWarning("Invalid room id = " + roomId);
			return;
		}
		
		GameObject containerPrefab = Resources.Load<GameObject>("guest_checkin_container");
		GameObject container = Instantiate(containerPrefab) as GameObject;
		container.transform.SetParent(roomController.roomTransform);
		container.transform.localPosition = new Vector3(0f, 0f, -2.74f);
		
		string prefabName = GameConfig.Instance.guests[guestId].GetAs<string, object, string>("prefab_name", string.Empty);
		GameObject characterPrefab = Resources.Load<GameObject>(prefabName);
		GameObject character = Instantiate(characterPrefab) as GameObject;
		character.transform.SetParent(container.transform);
		character.transform.localPosition = Vector3.zero;
		character.transform.localScale = characterPrefab.transform.localScale;
		
		// update guest character now
		CharacterManager cm = character.GetComponentInChildren<CharacterManager>();
		cm.enabled = false;
		cm.GuestId = guestId;
		cm.SetContainer(container);
		cm.SetCharacterState (CharacterState.CHECKING_OUT);
		
		s_GuestCharacters[guestId] = cm;
		
		// kill the current checked out guest sprite
		DestroySelf();
	}
	
	/// <summary>
	/// The map entry is removed first, so later events for this id only log a warning.
	/// </summary>
	void HandleCheckedOut()
	{
		int guestId = GuestId;
		s_GuestCharacters.Remove(guestId);
		
		SpawnGuestCheckoutAnimator(guestId);

		DestroySelf();
	}
	
	/// <summary>
	/// If the speech or currency icon is showing, the dialogue controller handles the tap.
	/// Otherwise, including when there is no bubble, it falls through to the character tap logic.
	/// </summary>
	void HandleTapSpeechBubble()
	{
		if (null != speechBubble)
		{
			DialogueController dc = speechBubble.GetComponent<DialogueController>();
			if (null != dc)
			{
				if (dc.speechIcon.activeSelf || dc.currencyIcon.activeSelf)
				{
					// that means the guest is in queue to get a room, so don't punch the speech bubble up or down
					// we will just let the telegramcontroller to handle it!
					dc.HandleTap();
				   return;
				}
			}
		} 
        
		SpeechBubbleOrCharacterTapped();
	}
	
	/// <summary>
	/// Taps are ignored outside the hotel view, while a popup is open, or while gestures are being
	/// ignored.
	/// </summary>
	public void HandleTap()
	{
		if (HotelTouchManager.Instance.CurrentViewMode != HotelTouchManager.ViewMode.HOTEL
			|| PopUpController.Instance.PopupIsActive
			|| HotelTouchManager.Instance.ignoreGestures
		)
		{
			return;
		}

		HandleTapSpeechBubble();

		if (audioSource)
		{
		}
	}

	/// <summary>
	/// Only a CHECKING_IN guest reacts, by telling the telegram controller it was tapped in the
	/// queue.
	/// </summary>
	public void SpeechBubbleOrCharacterTapped() {

		if (currentState == CharacterState.CHECKING_IN) {
			TelegramController.Instance.GuestInQueueTapped(GuestId);
			return;
		}

	}

	public void ResetAnimation() {
		DG.Tweening.DOTween.Complete(this);
	}

	/// <summary>
	/// Sets the scale to zero, then springs it back to one over animationDuration with an elastic
	/// ease, starting 0.05 s into the tween.
	/// </summary>
	public void AnimateBounce() {
		ResetAnimation();
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutElastic).Goto(0.05f,true);
	}
	
	/// <summary>
	/// Returns without spawning if there is no static data. The container is not parented, so it
	/// sits at the scene root. Animator index 2 selects the animation, and remove-then-add
	/// subscribes the new character to its events exactly once.
	/// </summary>
	public void SpawnGuestCheckoutAnimator(int guestId)
	{
		GuestStaticData gsd = GuestStaticData.Get (guestId);
		if (gsd == null) {
			return;
		}
		
		string prefabName = gsd.prefabName;
		
		// This animation is on the container parent
		GameObject containerPrefab = Resources.Load<GameObject>("guest_checkin_container");
		GameObject container = Instantiate(containerPrefab) as GameObject;
		
		// This is the character spawned
		GameObject characterPrefab = Resources.Load<GameObject>(prefabName);
		GameObject character = Instantiate(characterPrefab) as GameObject;
		character.transform.SetParent(container.transform);
		character.transform.localPosition = Vector3.zero;
		character.transform.localScale = characterPrefab.transform.localScale;
		
		// update guest character now
		CharacterManager cm = character.GetComponentInChildren<CharacterManager>();
		cm.enabled = false;
		cm.SetContainer(container);
		
		Animator animator = container.GetComponent<Animator>();
		animator.enabled = true;
		if (animator)
		{
			animator.SetInteger("index", 2);
		}
		
		AnimEventsController evs = container.GetComponent<AnimEventsController>();
		if (evs)
		{
			evs.OnEventTriggered -= cm.HandleAnimEventsController_OnEventTriggered;
			evs.OnEventTriggered += cm.HandleAnimEventsController_OnEventTriggered;
		}
	}

	/// <summary>
	/// Returns null when the guest has no static data. GuestId is set before calling the overload,
	/// which uses it as the map key.
	/// </summary>
	public static CharacterManager SpawnGuestInRoom(int guestId, Transform roomTransform)
	{
		GuestStaticData gsd = GuestStaticData.Get (guestId);
		if (gsd == null) {
			return null;
		}

		string prefabName = gsd.prefabName;

		
		GameObject characterPrefab = Resources.Load<GameObject>(prefabName);
		GameObject character = Instantiate(characterPrefab) as GameObject;
		CharacterManager cm = character.GetComponentInChildren<CharacterManager>();
		
		cm.SetCharacterState(CharacterState.CHECKED_IN);
		cm.GuestId = guestId;
		SpawnGuestInRoom(cm, roomTransform);
		return cm;
	}
	
	/// <summary>
	/// The character is placed under the container's first child with a positive x scale (for
	/// example -1 becomes 1). The container then sits at the room's origin with the prefab's scale,
	/// and the dialogue starts in the CHECKED_IN state.
	/// </summary>
	public static void SpawnGuestInRoom(CharacterManager cm, Transform roomTransform)
	{
		s_GuestCharacters[cm.GuestId] = cm;

		GameObject containerPrefab = Resources.Load<GameObject>("character_spawn_room_local");
		GameObject container = Instantiate(containerPrefab) as GameObject;
		
		Vector3 cmScale = cm.transform.localScale;
		cmScale.x = Mathf.Abs(cmScale.x);

		cm.transform.SetParent(container.transform.GetChild(0).transform);
		cm.transform.localPosition = Vector3.zero;
		cm.transform.localScale = cmScale;
		
		container.transform.SetParent(roomTransform);
		container.transform.localPosition = Vector3.zero;
		container.transform.localScale = containerPrefab.transform.localScale;
		
		cm.SetContainer(container);
		
		cm.SetCharacterState (CharacterManager.CharacterState.CHECKED_IN);
		cm.StartDialogue();

		DialogueController dc = cm.GetComponentInChildren<DialogueController>();
		if (dc)
		{
			dc.GuestId = cm.GuestId;
		}
	}

	/// <summary>
	/// Event id 2 from the checkout animation removes the character along with its container.
	/// </summary>
	void HandleAnimEventsController_OnEventTriggered (AnimEventsController sender, int eventId)
	{
		if (eventId == 2)
		{
			DestroySelf();
		}
	}
}
