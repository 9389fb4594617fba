// Stand-in for Lux Water's water volume and projector renderer (nothing is drawn; the volume raises its static events when a camera's collider enters or leaves its trigger).
using UnityEngine;

namespace LuxWater
{
    public partial class LuxWater_WaterVolume : MonoBehaviour
    {
        public static event System.Action OnEnterWaterVolume;
        public static event System.Action OnExitWaterVolume;

        void OnTriggerEnter(Collider other) { if (other.GetComponent<Camera>()) OnEnterWaterVolume?.Invoke(); }
        void OnTriggerExit(Collider other) { if (other.GetComponent<Camera>()) OnExitWaterVolume?.Invoke(); }
    }

    public partial class LuxWater_ProjectorRenderer : MonoBehaviour { }
}
