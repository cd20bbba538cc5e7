/*
 * Walks a GameObject along a queue of waypoints. NavigateTo appends a route from Pathfinding,
 * planned from the end of the queue or from startingWaypoint, and returns the travel time of the
 * whole queue. Update then moves toward the head of the queue each frame, raises the arrival
 * callbacks, turns the sprite and hides it inside elevators. When the queue empties, the last
 * waypoint becomes the new start and OnComplete fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CharacterNavigation : MonoBehaviour
{
    [SerializeField] Waypoint startingWaypoint;
    [SerializeField] int speed;

    /// <summary>
    /// Index 0 is the current target. Routes include their start, so a route appended to a
    /// non-empty queue begins with the queue's last waypoint again.
    /// </summary>
    List<Waypoint> destinations = new List<Waypoint>();

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public event System.Action OnComplete = () => { };
    public event System.Action<Waypoint> ReachedWayPoint = (Waypoint) => { };

    public float heightDeviation = 0f;
    const float EPSILON = 0.001f;
    bool currentlyVisible = true;

    public bool Paused
    {
        get; set;
    }


	// Use this for initialization
	void Start ()
    {
	
	}

    public void SetWaypoint(Waypoint wp)
    {
        startingWaypoint = wp;
        transform.position = wp.transform.position;
    }

    /// <summary>
    /// Sets the start and speed first so the overload below plans from this waypoint when nothing
    /// is queued and times the trip at this speed.
    /// </summary>
    public float NavigateTo(Waypoint waypoint, Waypoint start, int _speed, bool roundTrip)
    {
        startingWaypoint = start;
        speed = _speed;
        return NavigateTo(waypoint, roundTrip);
    }

    // Guests get this component in code (TelegramController), so no inspector speed: they walk at this one.
    const int GuestWalkSpeed = 4;

    /// <summary>
    /// The guests' walks (TelegramController): from the given start to the waypoint, one way.
    /// </summary>
    public float NavigateTo(Waypoint waypoint, Waypoint start)
    {
        return NavigateTo(waypoint, start, speed > 0 ? speed : GuestWalkSpeed, false);
    }

    public float NavigateTo(Waypoint waypoint, bool roundTrip=false)
    {
        var path = new List<Waypoint>();
        // Chains trips: a second call plans from where the first trip will end, not from the
        // current position.
        var from = destinations.Count > 0 ? destinations[destinations.Count - 1] : startingWaypoint;
        if (Pathfinding.PathToTarget(from, waypoint, path))
        {
            destinations.AddRange(path);
            // Round trip example: path [A,B,C] queues A,B,C, then drops C and reverses the rest to
            // add B,A, giving A,B,C,B,A.
            if (roundTrip)
            {
                path.RemoveAt(path.Count - 1);
                path.Reverse();

                destinations.AddRange(path);
            }
        }

        return CalculateTravelTime();
    }

    /// <summary>
    /// Sums the straight-line distances between consecutive queued waypoints and divides each by
    /// speed, e.g. legs of 6 and 2 units at speed 4 give 2 seconds. It starts at the first queued
    /// waypoint, not at the character's position, and returns 0 for fewer than two entries.
    /// </summary>
    float CalculateTravelTime()
    {
        if (destinations.Count <= 1)
            return 0;

        float totalTime = 0f;
        for (int i = 1; i<destinations.Count; i++)
        {
            var current = destinations[i].transform.position;
            var previous = destinations[i - 1].transform.position;
            totalTime += (current - previous).magnitude / speed;
        }

        return totalTime;
    }

    void SetSpriteVisiblity(bool visible)
    {
        var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in sprites)
        {
            sprite.enabled = visible;
        }

        currentlyVisible = visible;
    }

    void UpdateOrientation(Vector3 target)
    {
        var deltaPos = target - transform.position;
        if(Mathf.Abs(deltaPos.x) > Mathf.Abs(deltaPos.y) && Mathf.Abs(deltaPos.x) > Mathf.Abs(deltaPos.z))
        {
            var prevScale = transform.localScale;
            prevScale.x = deltaPos.x < 0 ? -1 : 1;
            transform.localScale = prevScale;
        }

    }

	// Update is called once per frame
	void Update ()
    {
        if (destinations.Count > 0 && !Paused)
        {
            var target = destinations[0].transform.position;

            if (Mathf.Abs(heightDeviation) > EPSILON)
                target.y += heightDeviation;

            transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * speed);

            float dist = (target - transform.position).magnitude;
            if(dist < EPSILON)
            {
                Waypoint completedWayPoint = destinations[0];

                // The first elevator waypoint hides the sprites. They stay hidden across
                // consecutive elevator waypoints and reappear at the elevator waypoint whose next
                // stop is not an elevator.
                if(completedWayPoint.type == Waypoint.Type.ELEVATOR)
                {
                    if(currentlyVisible)
                        SetSpriteVisiblity(false);
                    else if (destinations.Count > 1 && destinations[1].type != Waypoint.Type.ELEVATOR)
                        SetSpriteVisiblity(true);
                }

                ReachedWayPoint(completedWayPoint);
                completedWayPoint.SignalApproach();

                // Removed only after the callbacks, so handlers still see the completed waypoint
                // at the head of the queue.
                destinations.RemoveAt(0);
                if (destinations.Count > 0)
                    UpdateOrientation(destinations[0].transform.position);
                else
                {
                    startingWaypoint = completedWayPoint;
                    OnComplete();
                }

            }

        }
	}
}
