/*
 * Asset of tunable driving values, created from the Create menu, with defaults for speed,
 * steering, braking distance, acceleration and arrival distance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DriverSettings", menuName = "DriverSettings")]
public class DriverSettings : ScriptableObject
{
    public bool isCar = true;
    public float speed = 0.06f;
    public float steer = 0.2f;
    public float brakingDist = 15;
    public float accel = 0.02f;
    public float reachedGoalDist = 4;
}
