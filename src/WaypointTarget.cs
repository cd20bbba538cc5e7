/*
 * Resolves a waypoint by name through Waypoint.GetByName on every access.
 */
using UnityEngine;

public class WaypointTarget : MonoBehaviour
{
    public string targetName;
	public Waypoint waypoint
    {
        get
        {
            return Waypoint.GetByName(targetName);
        }
    }
}
