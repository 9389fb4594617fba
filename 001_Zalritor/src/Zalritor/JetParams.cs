/*
 * Holds jet tuning and runway state. In Start the client's jet begins on the runway except in Kids
 * play mode, and its trails lose the LOD component and get short, thin settings. assignTeam
 * colours the trails by team and finds the team's AircraftCarrier under its base. explode clears
 * the trails.
 */
using UnityEngine;

namespace Zalritor {

public class JetParams : MonoBehaviour
{
    public bool cockpitEnabled = true;
    [HideInInspector] public AircraftCarrier aircraftCarrier;
    public TrailRenderer[] trailRenderers;
    public Vector2 mouseSensitivity = new Vector2(0.2f, 0.2f);
    public Vector2 bankingClamp = new Vector2(70f, 50f);
    public bool useWorldY = true;

    public float jetRotSpeed = 2.5f;
    public float rotSpeedToVelCoef = 1f;
    public float jetBankXCoef = 0.02f;
    public float jetBankZCoef = 0.02f;
    public float jetThrottleRate = 0.5f;
    public float jetLiftCoef = 2.0f;
    public float lift = 0.002f;
    public float groundedLiftCoef = 300f;
    public float underwaterFrict = 0.95f;
    public float underwaterSteerFrict = 0.5f;
    public float aerodynamicEffect = 0.02f;
    public float wheelDmgThresh= 0.5f;
    public float wheelDmgCoef= 0.5f;

    /// <summary>
    /// Set here and by AircraftCarrier's triggers; while true, the carrier keeps the jet's rotation
    /// pinned to its spawn point.
    /// </summary>
    public bool isOnRunway = false;
    [HideInInspector] public float timeSinceRunway;
    [HideInInspector] public Quaternion exitRunwayRot;

    public bool autoTurboOnRunway = true;

    public Gradient blueClrGrad;
    public Gradient redClrGrad;

    void Start()
    {
        mgCar car = transform.root.GetComponent<mgCar>();
        if (car.player != null) {
            if (car.player.isClient) {
                if (Game.playMode != PlayMode.Kids) {
                    isOnRunway = true;
                }
            }
            // Only the client's jet gets the 0.3 s, half-width trails.
            if (trailRenderers != null && car.player.isClient && trailRenderers.Length != 0) {
                foreach (var trail in trailRenderers) {
                    trail.GetComponent<TrailRenderLOD>().enabled = false;
                    trail.time = 0.3f;
                    trail.widthMultiplier = 0.5f;
                }
            }
        }
    }
    public void assignTeam(TeamName teamName)
    {
        foreach (var item in trailRenderers)
        {
            // Any team other than Blue gets the red gradient.
            item.colorGradient = teamName == TeamName.Blue ? blueClrGrad : redClrGrad;
        }
        // The carrier lookup runs only when Base.blue exists.
        if (Base.blue)
        {
            if (teamName == TeamName.Blue)
            {
                aircraftCarrier = Base.blue.GetComponentInChildren<AircraftCarrier>();
            } else {
                aircraftCarrier = Base.red.GetComponentInChildren<AircraftCarrier>();
            }
        }
    }
    public void explode()
    {
        if (trailRenderers != null) {
            foreach (var item in trailRenderers)
            {
                item.Clear();
            }
        }
    }
}

}
