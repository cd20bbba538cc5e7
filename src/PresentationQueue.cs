using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs presentations one at a time; the next starts only after the current one signals completion.
/// </summary>
public class PresentationQueue : MonoBehaviour
{
    private class Presenter
    {
        public PresentationDelgate addHandler;
        public PresentationDelgate removeHandler;
        public System.Action presentHandler;
    }

    private static PresentationQueue s_Instance;
    public static PresentationQueue Instance {
        get {
            return s_Instance;
        }
    }

    public delegate void PresentationDelgate(System.Action handler);

    /// <summary>
    /// When set, presentations run at once and are not queued or tracked.
    /// </summary>
    public bool Disabled = false;
    public bool Paused { get; set; }

    private Presenter current = null;

    private Queue<Presenter> presenters = new Queue<Presenter>();

    void Awake()
    {
        s_Instance = this;
        Paused = false;
    }

    /// <summary>Queue a presentation.</summary>
    /// <param name="presentHandler">The handler to run when it is the presenters turn.</param>
    /// <param name="addHandler">Registers the completion handler on the object that will trigger the presenter's completion.</param>
    /// <param name="removeHandler">Unregisters the completion handler from the object that triggered the presenter's completion.</param>
    public void Queue(System.Action presentHandler, PresentationDelgate addHandler, PresentationDelgate removeHandler)
    {
        if(Disabled) {
            presentHandler();
            return;
        }

        Presenter presenter = new Presenter();
        presenter.presentHandler = presentHandler;
        presenter.addHandler = addHandler;
        presenter.removeHandler = removeHandler;
        presenters.Enqueue(presenter);
    }

    void PresentationCompleted()
    {
        // Unhooks the completion handler so a later trigger does not finish a different
        // presentation.
        current.removeHandler(PresentationCompleted);
        current = null;
    }

    void Update()
    {
        if (Paused) return;

        // At most one presentation starts per frame, and only when none is running.
        if (current == null && presenters.Count > 0) {
            current = presenters.Dequeue();
            current.presentHandler.Invoke();
            // The handler is attached after presenting, so completion raised synchronously inside
            // presentHandler is missed.
            current.addHandler(PresentationCompleted);
        }
    }
}
