/*
 * Creates a fresh shared waypoint list in Awake, which drops any waypoints registered before it
 * ran.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaypointManager : MonoBehaviour
{
    public static List<Waypoint> waypoints;

    // Use this for initialization
    void Awake()
    {
        waypoints = new List<Waypoint>();
    }
}
