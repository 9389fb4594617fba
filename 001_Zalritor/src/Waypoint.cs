/*
 * Adds each waypoint to WaypointManager's shared list on Start, so the manager's Awake must
 * already have created that list.
 */
using UnityEngine;
using System.Collections.Generic;

public class Waypoint : MonoBehaviour
{
    public List<Waypoint> connectionPoints;

    // Use this for initialization
    void Start()
    {
        WaypointManager.waypoints.Add(this);
    }
}
