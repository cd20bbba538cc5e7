/*
 * Drives a guest's speech UI through check-in, stay and check-out. While checking in an emote is
 * shown. On the first CHECKED_IN a greeting appears and expires after two seconds, and after that
 * a speech icon reappears on a randomized timer. Tapping the icon expands a random line, and its
 * expiry returns to CHECKED_IN, which schedules the next icon. A static slot keeps at most one
 * expanded dialogue across all guests, and the bubble is hidden in LateUpdate through a flag.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class DialogueController : MonoBehaviour
{
    public enum DialogueState
    {
        CHECKING_IN,
        CHECKED_IN,
        CHECKING_OUT,
        NONE
    }

    [HideInInspector]
    public int GuestId;

    public Image dialogueBubble;
    public TMP_Text dialogueText;
    public GameObject speechIcon;
    public GameObject emoteBubble;
    public Image Emote;
    public Sprite checkInEmote;
    public Sprite checkOutEmote;
    public GameObject currencyIcon;
    public float SpawnNewDialogue;
    public float DismissExpandedDialogue;
    public Transform anchorTransform;

    public CharacterManager characterManager;

    DialogueState CurrentState = DialogueState.NONE;
    bool hideDialogueFlag = false;

	[StaticClean]
	public static void StaticClean()
	{
	    currentExpandedDialogue = null;
	}
	// Use this for initialization
	void Start ()
    {
    }
	
	void OnDestroy ()
    {
	}

    public void HandleTap()
    {
        if (HotelTouchManager.Instance.CurrentViewMode == HotelTouchManager.HotelViewMode.EditorMode)
            return;

        // While checking in or out, taps go to the character manager instead of the dialogue.
        if (CurrentState == DialogueState.CHECKING_IN || CurrentState == DialogueState.CHECKING_OUT)
        {
            characterManager.SpeechBubbleOrCharacterTapped();
        }

        else if (CurrentState == DialogueState.CHECKED_IN)
        {
            if (speechIcon.activeSelf)
            {
                ExpandDialogue();
            }
            else if (dialogueBubble.enabled)
            {
                ExpireDialogue();
            }
        }
    }

    

    public void SetState(DialogueState newState = DialogueState.NONE)
    {
        // Cleared first, so only CHECKING_IN leaves the emote visible.
        emoteBubble.SetActive(false);

        switch(newState)
        {
            case DialogueState.CHECKING_IN:
                emoteBubble.SetActive(true);
                break;

            case DialogueState.CHECKED_IN:

                // Reads the previous state, which is why CurrentState is assigned only at the end:
                // the greeting shows only on the transition from CHECKING_IN.
                if(CurrentState == DialogueState.CHECKING_IN)
                {
                    Assert.IsTrue(GameConfig.Instance.dialogue.ContainsKey(GuestId));

                    ShowMessage(GameConfig.Instance.dialogue[GuestId][0]);
                    Invoke("ExpireDialogue", (2.0f));
                }
                else
                {
                    // Example: SpawnNewDialogue 20 gives a delay between 18 and 22 seconds. The
                    // CancelInvoke keeps only one icon pending.
                    float offsetBy10Percent = 0.1f * SpawnNewDialogue;
                    float randomTimeWithinTenPercentRange = SpawnNewDialogue + UnityEngine.Random.Range(-offsetBy10Percent, offsetBy10Percent);

                    CancelInvoke("ShowSpeechBubble");
                    Invoke("ShowSpeechBubble", randomTimeWithinTenPercentRange);
                }
                
                break;

            case DialogueState.CHECKING_OUT:
                CancelInvoke("ExpireDialogue");
                CancelInvoke("ShowSpeechBubble");
                // Releasing the slot keeps another guest's ExpandDialogue from calling
                // ExpireDialogue, and so SetState(CHECKED_IN), on a guest who is checking out.
                if (currentExpandedDialogue == this)
                    currentExpandedDialogue = null;
                break;
        }

        CurrentState = newState;
        
    }

    void ShowSpeechBubble()
    {
        // Below level 3 nothing is shown and nothing reschedules, so icons resume only after the
        // next SetState(CHECKED_IN).
        if (ProgressionModel.Instance.currentLevel < 3)
            return;
        
        speechIcon.SetActive(true);
    }

    public void ShowMessage(string message)
    {
        speechIcon.SetActive(false);
        emoteBubble.SetActive(false);
        dialogueText.enabled = true;
        dialogueText.text = message;
        dialogueBubble.enabled = true;
    }

    static DialogueController currentExpandedDialogue = null;
    void ExpandDialogue()
    {
        // Expires the previously expanded guest first, so only one bubble is open.
        // SetAsLastSibling then draws this one above its siblings.
        if (currentExpandedDialogue != null)
        {
            currentExpandedDialogue.ExpireDialogue();
        }

        refreshDialogue();
        speechIcon.SetActive(false);
        dialogueText.enabled = true;
        dialogueBubble.enabled = true;

        currentExpandedDialogue = this;
        transform.SetAsLastSibling();

        Invoke("ExpireDialogue", DismissExpandedDialogue);
    }

    public void ExpireDialogue()
    {
        if (currentExpandedDialogue == this)
            currentExpandedDialogue = null;

        CancelInvoke("ExpireDialogue");

        hideDialogueFlag = true;
        // From CHECKED_IN this takes the branch that schedules the next speech icon.
        SetState(DialogueState.CHECKED_IN);

    }

    void LateUpdate()
    {
        // Hiding runs here, after this frame's Update calls, and also hides the currency icon.
        if (hideDialogueFlag)
        {
            hideDialogueFlag = false;
            currencyIcon.SetActive(false);
            dialogueBubble.enabled = false;
            dialogueText.enabled = false;
        }
    }

    void refreshDialogue()
    {
        List<string> dialogues = GameConfig.Instance.dialogue[GuestId];
        string text = dialogues[UnityEngine.Random.Range(0, dialogues.Count - 1)];
        dialogueText.text = text;
    }
}
