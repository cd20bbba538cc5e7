/*
 * Implements the step types a hint's sequence is built from. Each step raises Completed with a
 * flag that tells the Hint whether to continue. DialogueState waits until its spawned actor
 * finishes talking, and EventState waits for a matching tutorial event while optionally pointing
 * at a named target. PanCameraState and PopupState issue their action and report completion before
 * Run returns. Completed events start with empty handlers so they can be raised with no
 * subscribers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

internal class DialogueState : HintState
{
    private HintTextFormatter formatter;

    public enum Facing
    {
        LEFT, RIGHT
    }

    public List<string> lines;
	public string actor;
	/// <summary>
	/// HintSystem.Load never sets this, so loaded dialogues keep the enum default, LEFT.
	/// </summary>
	public Facing facing;
    public bool keepBackdrop;

    public event System.Action<bool> Completed = (bool a) => { };

    public DialogueState( HintTextFormatter _formatter = null )
    {
        formatter = _formatter;
    }

    public void Run()
    {
        // Loads a prefab chosen by facing and creates a fresh actor for each run; ActorCompleted
        // later destroys it.
        DialogueActorController prefab = null;
        if( facing == Facing.LEFT)
        {
            prefab = (DialogueActorController) Resources.Load<DialogueActorController>("DialogueActorLeft");
        }
        else
        {
            prefab = (DialogueActorController) Resources.Load<DialogueActorController>("DialogueActorRight");
        }
        DialogueActorController ourguy = GameObject.Instantiate(prefab) as DialogueActorController;
        List<string> text = new List<string>();

        // Each entry is a text key. It is looked up first and then passed through the hint's
        // formatter when there is one.
        foreach (string t in lines)
        {
            string a = TextManager.Instance.GetText(t);
            if (formatter != null)
            {
                text.Add(formatter.Format(a));
            }
            else
            {
                text.Add(a);
            }
        }
        ourguy.Initialize(text.ToArray(), this.actor, true, false, keepBackdrop);
        ourguy.transform.localScale = Vector3.one;

        TutorialGameActions.OverlayActor(ourguy.gameObject);

        ourguy.Perform();

        ourguy.DialogueCompleted += ActorCompleted;
    }

    /// <summary>
    /// Unhooks and destroys the actor, then passes its completed flag on; false makes the Hint skip
    /// its remaining steps.
    /// </summary>
    void ActorCompleted(DialogueActorController actor, bool completed)
    {
        actor.DialogueCompleted -= ActorCompleted;
        GameObject.Destroy(actor.gameObject);

        Completed( completed );
    }
}

internal class EventState : HintState
{
    private TutorialEventHandler.TutorialEvent eventid;
    private string pointerTargetName;
    private string filtercontrolkey;
    bool isUIPointer;

    public event System.Action<bool> Completed = (bool a) => { };

    public EventState(string eventname, string pointer_target, string filter_key)
    {
        // Enum.Parse throws on a name that matches no TutorialEvent, so a bad event_name fails
        // while HintSystem.Load is building hints.
        eventid = (TutorialEventHandler.TutorialEvent)System.Enum.Parse(typeof(TutorialEventHandler.TutorialEvent), eventname);
        pointerTargetName = pointer_target;
        filtercontrolkey = filter_key;
    }

    public void Run()
    {
        // Subscribes before the pointer lookup, so the step still completes on its event even when
        // no target is found and Run returns early.
        TutorialEventHandler.eventDispatched += HandleEvent;
        if (!string.IsNullOrEmpty(pointerTargetName))
        {
            // Uses the first target with that name that is active in the hierarchy.
            TutorialUIHintTarget target = TutorialUIHintTarget.GetTargetsWithName(pointerTargetName).Where(x => x.gameObject.activeInHierarchy).FirstOrDefault();
            if (null == target)
            {
                return;
            }
            int uiLayer = LayerMask.NameToLayer("UI");
            // A target on the UI layer also turns off gestures and sets the filter key.
            // isUIPointer records this so HandleEvent undoes the matching kind of pointer.
            if (uiLayer == target.gameObject.layer)
            {
                HotelTouchManager.Instance.ignoreGestures = true;
                TutorialUIFilterControl.currentTargetName = filtercontrolkey;
                RectTransform targetRT = target.transform as RectTransform;
                TutorialGameActions.ShowHandPointerUI(targetRT, Vector2.zero);
                isUIPointer = true;
            }
            else
            {
                TutorialGameActions.ShowHandPointer(target.transform, Vector2.zero);
            }
        }        
    }

    void HandleEvent(TutorialEventHandler.TutorialEvent e)
    {
        // Other events are ignored, and unsubscribing on the first match means the step completes
        // only once.
        if (e == eventid)
        {
            TutorialEventHandler.eventDispatched -= HandleEvent;
            if (!string.IsNullOrEmpty(pointerTargetName))
            {
                if (!isUIPointer)
                {
                    TutorialGameActions.HideHandPointer();
                }
                else
                {
                    TutorialGameActions.HideHandPointerUI();
                    TutorialUIFilterControl.currentTargetName = string.Empty;
                    HotelTouchManager.Instance.ignoreGestures = false;
                }
            }
            Completed(true);
        }
    }
}

internal class PanCameraState : HintState
{
    private string targetname;

    private Context Blackboard;

    public event System.Action<bool> Completed = (bool a) => { };

    public PanCameraState(Context blackboard, string _targetname = "")
    {
        Blackboard = blackboard;
        targetname = _targetname;
    }

    public void Run()
    {
        // A camera target placed on the blackboard takes priority and is cleared after use, so it
        // serves a single pan. Otherwise a named TutorialCameraTarget is looked up.
        if (Blackboard.cameraTarget != null)
        {
            HotelTouchManager.Instance.PanCameraToTarget(Blackboard.cameraTarget, true, 0.8f, true, HotelTouchManager.ViewMode.HOTEL);
            Blackboard.cameraTarget = null;
        }
        else if( !string.IsNullOrEmpty( targetname ) )
        {
            Transform cameraTarget = GetCameraTarget( targetname );
            HotelTouchManager.Instance.PanCameraToTarget(cameraTarget, true, 0.8f, true, HotelTouchManager.ViewMode.HOTEL);
        }

        Debug.Log("Camera pan completed");
        // Raised right after the pan request, so the next step starts without waiting on this
        // state.
        Completed(true);
    }

    /// <summary>
    /// Scans every TutorialCameraTarget in the scene and returns the first with a matching name. It
    /// returns null when the name is empty or nothing matches.
    /// </summary>
    Transform GetCameraTarget(string targetName)
    {
        if (targetName == string.Empty)
        {
            return null;
        }

        TutorialCameraTarget[] targets = GameObject.FindObjectsOfType<TutorialCameraTarget>();

        foreach (TutorialCameraTarget target in targets)
        {
            if (target.targetName == targetName)
            {
                return target.transform;
            }
        }
        return null;
    }
}

internal class PopupState : HintState
{
    private string popupName;

    public event System.Action<bool> Completed = (bool a) => { };

    public PopupState(string popupName)
    {
        this.popupName = popupName;
    }

    public void Run()
    {
        // popupName is a Resources path. Completed follows immediately, without waiting for the
        // popup to close.
        PopUpController.Instance.ShowPopup(UnityEngine.Resources.Load<GameObject>(popupName), true, false, false, true);
        Completed(true);
    }

}
