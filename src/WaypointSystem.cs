/*
 * Models a graph of named waypoints and finds routes through it. Each enabled Waypoint registers
 * itself in a static map by GameObject name for GetByName lookups, lists its outgoing neighbours,
 * and lets movers notify it on arrival through SignalApproach. Pathfinding runs A* over the
 * neighbour links, using straight-line distance both as the edge cost and as the estimate to the
 * target.
 */
using UnityEngine;
using System.Collections.Generic;
using Priority_Queue;
using System;

public class Waypoint : MonoBehaviour
{
    public Waypoint[] neighbours;
    
    public enum Type
    {
        BASIC,
        ROOM,
        ELEVATOR
    }

    public Type type;

    /// <summary>
    /// Keyed by GameObject name, so a later-enabled waypoint with the same name replaces the
    /// earlier entry.
    /// </summary>
    static private Dictionary<string, Waypoint> s_WaypointMap = new Dictionary<string, Waypoint>();

    [HideInInspector]
    public System.Action<Waypoint> OnObjectApproaching = (Waypoint) => {

    };

    [StaticClean]
    public static void StaticClean()
    {
        s_WaypointMap.Clear();
    }

    void OnDisable()
    {
        s_WaypointMap.Remove(gameObject.name);
    }

    void OnEnable()
    {
        s_WaypointMap[gameObject.name] = this;
    }

    /// <summary>
    /// Returns null with a warning for names that are not currently registered, such as those of
    /// disabled waypoints.
    /// </summary>
    public static Waypoint GetByName(string name)
    {
        Waypoint wp = null;

        if (!s_WaypointMap.TryGetValue(name, out wp))
        {
            Debug.LogWarning("Invalid waypoint name = " + name);
            return null;
        }

        return wp;
    }

    public void SignalApproach()
    {
        OnObjectApproaching(this);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 0.5f);

        foreach (var n in neighbours)
            Gizmos.DrawLine(transform.position, n.transform.position);
    }
}

public class Pathfinding
{
    public delegate void OnComplete();

    static float EuclideanDistance(Waypoint a, Waypoint b)
    {
        return (a.transform.position - b.transform.position).magnitude;
    }

    public static bool PathToTarget(Waypoint start, Waypoint target, List<Waypoint> route)
    {
        //construct data
        var cameFrom = new Dictionary<Waypoint, Waypoint>();
        var costSoFar = new Dictionary<Waypoint, float>();

        // The null predecessor marks the start, which is where BuildPath stops walking back.
        cameFrom[start] = null;
        costSoFar[start] = 0;

        var frontier = new SimplePriorityQueue<Waypoint, float>();
        frontier.Enqueue(start, 0);

        bool found = false;

        //loop
        while (frontier.Count != 0)
        {
            var currentWaypoint = frontier.Dequeue();
            // Stops when the target is dequeued, not when it is first seen, so its cost is final.
            if (currentWaypoint == target)
            {
                found = true;
                break;
            }

            foreach (var next in currentWaypoint.neighbours)
            {
                var newCost = costSoFar[currentWaypoint] + EuclideanDistance(currentWaypoint, next);

                if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                {
                    costSoFar[next] = newCost;
                    var priority = newCost + EuclideanDistance(next, target);
                    frontier.Enqueue(next, priority);
                    cameFrom[next] = currentWaypoint;
                }
            }
        }

        //build the route
        if (!found)
            return false;

        BuildPath(cameFrom, target, route);
        return true;
    }

    static void BuildPath(Dictionary<Waypoint, Waypoint> cameFrom, Waypoint target, List<Waypoint> route)
    {
        // Walks predecessors from the target back to the start and then reverses the list, so an
        // empty route ends up running from start to target inclusive, e.g. [A,B,C], or [A] when
        // the start is the target.
        var current = target;
        do
        {
            route.Add(current);
            current = cameFrom[current];
        } while (current != null);

        route.Reverse();
    }
}
