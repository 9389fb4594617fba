// Stand-in for Standard Assets ImageEffects GlobalFog (plain: holds its settings; no fog is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public partial class GlobalFog : MonoBehaviour
    {
        public bool excludeFarPixels = true;
    }
}
