// Stand-in for CodeStage Anti-Cheat Toolkit's SpeedHackDetector (no detection runs in this build, so stopping it changes nothing).
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
    public partial class SpeedHackDetector : MonoBehaviour
    {
        public static void StopDetection() { }
    }
}
