// Stand-in for BoneCracker Realistic Tank Controller's RTCTankController (plain: holds the tank's settings and drive state; it drives nothing).
using UnityEngine;

public partial class RTCTankController : MonoBehaviour
{
    public WheelCollider[] wheelColliders_L = new WheelCollider[0];
    public float engineTorque = 2500f, maxEngineRPM = 5000f, minEngineRPM = 1000f, maxSpeed = 60f, airTurboFrict;
    public float throttle, fuelInput, wheelSlip;
}
