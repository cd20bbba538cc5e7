/*
 * Loads cut scenes from a JSON resource and plays each one as a chain of dialogue and event steps.
 * Load fills the static cutScenes list and turns each raw step into a DialogueState or an
 * EventState. StartCutScene finds a scene by id and calls Present, which runs one step at a time:
 * each step's Completed event calls back into RunSequenceStep, which unhooks the previous step and
 * starts the next. When the steps run out, or a step reports that it should not advance, the
 * backdrop is hidden and the scene's Completed event fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*
Cut Scene Manager
------------------
- Object that retrieves cut scene stuff from a json file
- uses simple, pure data bits to avoid proper serialization with behaviors and such
- Run on command from elsewhere
  - runs each scene, one at a time
*/

class CutScene
{
    public int id { get; set; }
    public List<HintState> sequence { get; set; }

    /// <summary>
    /// This is the index of the next step to run. After a step starts it points one past that step,
    /// which is why the running step is sequence[sequencenumber - 1].
    /// </summary>
    int sequencenumber = 0;

    public event Action Completed = () => { };

    public void Present()
    {
        // Resetting the index lets the same scene be presented again from its first step.
        sequencenumber = 0;
        RunSequenceStep(true);
    }

    private void RunSequenceStep(bool advanceSequence)
    {
        if (sequencenumber > 0)
        {
            // Unhooking the finished step stops a later run of that step from calling back into
            // this scene.
            sequence[sequencenumber - 1].Completed -= RunSequenceStep;
        }

        // A false flag ends the whole scene early. For example, with three steps, if step 2
        // reports false, sequencenumber is 2 and the else branch runs.
        if (advanceSequence && sequencenumber < sequence.Count)
        {
            HintState state = sequence[sequencenumber];
            state.Completed += RunSequenceStep;
            sequencenumber++;
            state.Run();
        }
        else
        {
            Debug.Log("Cut Scene " + id + (advanceSequence ? " completed!" : " skipped!"));
            TutorialGameActions.HideBackground();
            Completed();
        }
    }
}

public class CutSceneManager
{
    static List<CutScene> cutScenes = new List<CutScene>();

    public static void StartCutScene(int id)
    {
        foreach (CutScene scene in cutScenes)
        {
            if (scene.id == id)
            {
                scene.Present();
                scene.Completed += EndCutScene;
                return;
            }
        }

        Debug.LogError("Cut scene with id " + id + " not found");
    }

    public static void EndCutScene()
    {
        // yeah this is just a shell
    }

    public static void Load() {
        string path = "JSON/cutscenes";
        TextAsset targetFile = (TextAsset) Resources.Load(path);

        var rawdata = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HintSerializationProxy>>(targetFile.text);
        // Clearing first means that calling Load again replaces the scenes instead of adding
        // duplicates.
        cutScenes.Clear();

        foreach(var cs in rawdata)
        {
            var cutscene = new CutScene();
            cutscene.id = cs.id;
            cutscene.sequence = new List<HintState>();

            foreach (var step in cs.sequence)
            {
                if (step.type == "dialogue")
                {
                    var newstep = new DialogueState(null);
                    newstep.lines = step.lines;
                    newstep.actor = step.actor;
                    // Any value other than "left", including null, makes the actor face right.
                    newstep.facing = step.enters_from == "left" ? DialogueState.Facing.LEFT : DialogueState.Facing.RIGHT;
                    // The backdrop stays up between dialogue steps and is hidden once, when
                    // RunSequenceStep reaches the end.
                    newstep.keepBackdrop = true;

                    cutscene.sequence.Add(newstep);
                }
                else if (step.type == "event")
                {
                    var newstep = new EventState(step.event_name, step.pointer_target, step.filter_key);
                    cutscene.sequence.Add(newstep);
                }
                else
                {
                    // A step of unknown type is logged and dropped, and the scene keeps its
                    // remaining steps.
                    Debug.LogError("Unknown cut scene state type");
                }
            }

            cutScenes.Add(cutscene);
        }
    }
}
