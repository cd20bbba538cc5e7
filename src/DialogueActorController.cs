/*
 * Shows a character portrait and a text panel, then steps through lines of dialogue with a
 * typewriter reveal. Initialize supplies the lines, the sprite and the options. Perform waits one
 * frame, slides the UI in, shows the first line and blocks gestures. Each advanceDialogue call
 * either finishes the current reveal at once or shows the next line. After the last line it slides
 * the UI out, restores gestures and raises DialogueCompleted with true. SkipClicked does the same
 * teardown but raises false.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;

public class DialogueActorController : MonoBehaviour
{
    /// <summary>
    /// The bool is true when every line was read and false when the dialogue was skipped. The empty
    /// lambda lets the event be raised without a null check.
    /// </summary>
    public event System.Action<DialogueActorController, bool> DialogueCompleted = (DialogueActorController a, bool b) => { };

    [SerializeField] Image character;
    [SerializeField] GameObject textPanel;
    [SerializeField] TMP_Text dialogueText;
    [SerializeField] GameObject tapAnywhere;
    [SerializeField] Button SkipButton;
    [SerializeField] bool toggle = false;
    /// <summary>
    /// Index of the next line to show, not of the line currently on screen.
    /// </summary>
    int currentLine = 0;
    string[] dialogue;
    /// <summary>
    /// True while Update is revealing the current line character by character.
    /// </summary>
    bool typewriterOn = false;
    bool localizeText;
    bool keepBackdrop = false;

    private void Start()
    {
        character.GetComponent<UIElementSlider>().Show(false, false, null);
        textPanel.GetComponent<UIElementSlider>().Show(false, false, null);
        tapAnywhere.SetActive(false);
    }

    public void Initialize(string[] _dialogue, string actor, bool showSkip = false, bool localize = true, bool _keepBackdrop = false)
    {
        dialogue = _dialogue;
        character.sprite = Resources.Load<Sprite>(actor);
        localizeText = localize;
        keepBackdrop = _keepBackdrop;

        if (!showSkip && SkipButton != null)
        {
            SkipButton.gameObject.SetActive(false);
        }
    }

    public void Perform()
    {
        StartCoroutine(CoroPerform());
    }

    System.Collections.IEnumerator CoroPerform()
    {
        // Waiting one frame means Start, which hides both panels, has already run before they are
        // shown.
        yield return 0;
        character.GetComponent<UIElementSlider>().Show(true, true, null);
        textPanel.GetComponent<UIElementSlider>().Show(true, true, null);
        currentLine = 0;
        // Passing false means the opening line plays no click sound.
        advanceDialogue(false);
        TutorialGameActions.ShowBackground();
        TutorialGameActions.DisableGestures(true);
        tapAnywhere.SetActive(true);
    }

    public void advanceDialogue()
    {
        // A tap during a reveal only ends the typewriter, so Update shows the full text. The next
        // tap then advances to the next line.
        if (typewriterOn)
        {
            typewriterOn = false;
        }
        else
        {
            advanceDialogue(true);
        }
    }

    void advanceDialogue(bool playsound)
    {
        if (dialogue == null)
        {
            Debug.Log("dialogue is null");
            return;
        }

        if (playsound)
        {
            SoundManager.DispatchSoundEvent(SoundManager.SoundEvent.TUTORIAL_RESPONSE_CLICKED);
        }        

        if (currentLine < dialogue.Length)
        {
            string s = localizeText ? TextManager.Instance.GetText(dialogue[currentLine]) : dialogue[currentLine];

            // Each bracketed placeholder such as [coins] is replaced with the fact of that name
            // from the HintSystem blackboard. A leading %, as in [%title], makes it return the
            // localized value.
            s = Regex.Replace(s, @"(\[[A-Za-z0-9_=%]+\])", m =>
            {
                string factkey = m.Value.Substring(1, m.Value.Length - 2);
                return HintSystem.Blackboard.getFactAsString(factkey);
            });

            // Starting from zero visible characters lets Update reveal the new line from its
            // beginning.
            dialogueText.maxVisibleCharacters = 0;
            dialogueText.text = s;
            typewriterOn = true;
            currentLine++;
        }
        else
        {
            character.GetComponent<UIElementSlider>().Show(false, true, null);
            textPanel.GetComponent<UIElementSlider>().Show(false, true, null);
            TutorialGameActions.DisableGestures(false);

            if (!keepBackdrop)
            {
                TutorialGameActions.HideBackground();
            }

            DialogueCompleted(this, true);
        }

        // This call runs after both branches, so on completion it tracks the last line shown once
        // more.
        GameTracker.TrackFunnel("TutorialText", 101, dialogueText.text, 1, false);
    }

    System.Collections.IEnumerator Wait(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }

    void Update()
    {
        if (typewriterOn)
        {
            if (dialogueText.maxVisibleCharacters < dialogueText.text.Length)
            {
                // One character is revealed per frame, so reveal speed depends on frame rate. For
                // example, a 60-character line takes 60 frames.
                dialogueText.maxVisibleCharacters++;
                if (dialogueText.maxVisibleCharacters == dialogueText.text.Length)
                {
                    typewriterOn = false;
                    return;
                }
                Wait(0.05f);
            }
            else
            {
                typewriterOn = false;
            }
        }
        else
        {
            // Outside a reveal, the full text is forced visible every frame.
            dialogueText.maxVisibleCharacters = dialogueText.text.Length;
            typewriterOn = false;
        }
    }

    public void SkipClicked()
    {
        character.GetComponent<UIElementSlider>().Show(false, true, null);
        textPanel.GetComponent<UIElementSlider>().Show(false, true, null);
        TutorialGameActions.DisableGestures(false);

        if (!keepBackdrop)
        {
            TutorialGameActions.HideBackground();
        }

        DialogueCompleted(this, false);
    }
}
