// Stand-in for Standard Assets Water (WaterBase, PlanarReflection): plain components, nothing is reflected or drawn.
using UnityEngine;

namespace UnityStandardAssets.Water
{
    public partial class WaterBase : MonoBehaviour { }

    public partial class PlanarReflection : MonoBehaviour
    {
        public LayerMask reflectionMask = -1;
    }
}
