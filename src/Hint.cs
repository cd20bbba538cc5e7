/*
 * Holds the data and playback logic for a single hint, plus the plain types its JSON is read into.
 * A hint plays its list of HintState steps in order. Each step is subscribed to and run, and when
 * it finishes it calls back into RunSequenceStep, which either starts the next step or ends the
 * hint by raising Completed. Checked, Triggered and Shown write per-hint timestamps and a trigger
 * counter into the shared blackboard, where the hint's criteria read them back as cooldowns and
 * limits.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// One tutorial stage. HintSystem.Initialize fills criteria and stageName, AddTutorialStage
/// supplies startNode, and HintSystem.Update sets isFired once the stage has been started.
/// </summary>
public class TutorialTrigger
{
    public string scene;
    public bool isFired = false;
    public Criteria criteria;
    public string stageName;
    public GameObject startNode;
}


class Hint
{
    public int id { get; set; }
    public List<HintState> sequence { get; set; }

    public HintTextFormatter formatter;
    public Criteria criteria;

    /// <summary>
    /// Counts the steps already started, so the step that is currently running sits at
    /// sequencenumber - 1.
    /// </summary>
    int sequencenumber = 0;
    
    /// <summary>
    /// Handler for each step's Completed event. Example with two steps: Present starts step 0 and
    /// the counter becomes 1. Step 0 reports true, so it is unhooked and step 1 starts, making the
    /// counter 2. Step 1 reports true and is unhooked, and since 2 is not below 2 the hint
    /// completes. A step reporting false ends the hint at once as skipped, and an empty sequence
    /// completes straight from Present.
    /// </summary>
    void RunSequenceStep( bool advanceSequence )
    {
        if( sequencenumber > 0 )
        {
            sequence[sequencenumber - 1].Completed -= RunSequenceStep;
        }
        if (advanceSequence && sequencenumber < sequence.Count)
        {
            HintState currentstate = sequence[sequencenumber];
            // Subscribing and incrementing must come before Run because a step may raise Completed
            // inside Run. That re-enters this method, which must then unhook this same step.
            currentstate.Completed += RunSequenceStep;
            sequencenumber++;
            
            currentstate.Run();
        }
        else
        {
            UberDebug.LogChannel("Hint System", "Hint " + id + (advanceSequence ? " completed!" : " skipped!"));
            TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HINTSYSTEM_COMPLETED);
            Completed();
        }
    }

    /// <summary>
    /// Starts with an empty handler so the event can be raised when nothing is subscribed.
    /// </summary>
    public event System.Action Completed = () => { };

    public void Present()
    {
        sequencenumber = 0;
        RunSequenceStep(true);
        TutorialEventHandler.Dispatch(TutorialEventHandler.TutorialEvent.HINTSYSTEM_STARTED);
    }

    public void Checked()
    {
        criteria.Blackboard.addFact("hint" + id + "_checked_time", System.DateTime.UtcNow.ToUnixTime());
    }

    public void Triggered()
    {
        // Starts from the stored count when one exists, so the first trigger stores 1 and a stored
        // 2 becomes 3.
        double times = 0;
        if (criteria.Blackboard.FactExistsAsNumber("hint" + id + "_triggered_times"))
        {
            times = criteria.Blackboard.getFactAsNumber("hint" + id + "_triggered_times");
        }
        criteria.Blackboard.addFact("hint" + id + "_triggered_times", times + 1);
        criteria.Blackboard.addFact("hint" + id + "_triggered_time", System.DateTime.UtcNow.ToUnixTime());
    }

    public void Shown()
    {
        // This time feeds the cooldown and time-since-shown criteria built in HintSystem.Load.
        string factname = "hint" + id + "_shown_time";
        System.DateTime shown = System.DateTime.UtcNow;
        double doubleshown = shown.ToUnixTime();
        UberDebug.LogChannel("Hint System", "Recording " + factname + " as " + doubleshown.ToString("F") + " " + shown.ToUnixTime().ToString("F"));
        criteria.Blackboard.addFact(factname, doubleshown);
    }
}



/**
 * This class is a proxy object to allow us to construct hints
 * from JSON without cluttering the internals with private 
 * implementation details and field name mangement
 */
class HintSerializationProxy
{
    public int id { get; set; }
    public List<HintStateSerializationProxy> sequence { get; set; }
}

/// <summary>
/// Flat union of every step's fields. HintSystem.Load picks fields by type: lines and actor for
/// dialogue, pan_target for camera_pan, event_name, pointer_target and filter_key for event, and
/// popup_name for popup.
/// </summary>
class HintStateSerializationProxy
{
    public string type { get; set; }
    public List<string> lines { get; set; }
    public string actor { get; set; }
    public string enters_from { get; set; }
	public string pan_target { get; set; }
    public string event_name { get; set; }
    public string pointer_target { get; set; }
    public string filter_key { get; set; }
    public string popup_name { get; set; }
}
