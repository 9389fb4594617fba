/*
 * Declares a MonoBehaviour component that defines no fields or behaviour.
 */
using UnityEngine;

public class RTCTankGunController : MonoBehaviour{

}
