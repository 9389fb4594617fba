/*
 * Subscribes to LuxWater_WaterVolume's static enter and exit events while enabled and logs each
 * one. OnDisable unsubscribes so that a disabled or destroyed listener is not called.
 */
using UnityEngine;

public class LuxWater_WaterVolumeListener : MonoBehaviour {

    void OnEnable()
    {
        LuxWater.LuxWater_WaterVolume.OnEnterWaterVolume += Enter;
        LuxWater.LuxWater_WaterVolume.OnExitWaterVolume += Exit;
    }

    void OnDisable()
    {
        LuxWater.LuxWater_WaterVolume.OnEnterWaterVolume -= Enter;
        LuxWater.LuxWater_WaterVolume.OnExitWaterVolume -= Exit;
    }

    void Enter()
    {
        Debug.Log("Entered.");
    }

    void Exit()
    {
        Debug.Log("Exited.");
    }



}
