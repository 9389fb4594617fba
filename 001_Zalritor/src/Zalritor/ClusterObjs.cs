/*
 * At start, groups this object's children into clusters by proximity using clusterSize. Each
 * cluster gets a renderer with its first child's material, and its children are merged into one
 * mesh, with the originals destroyed. Shadows are turned off unless castShadows is set.
 */
using UnityEngine;

namespace Zalritor
{
    public class ClusterObjs : MonoBehaviour
    {
        public float clusterSize = 40;
        public bool castShadows;

        void Start()
        {
            var clusters = SortByProximity.Sort(transform, true, clusterSize);

            foreach (var cluster in clusters)
            {
                cluster.AddComponent<MeshFilter>();
                MeshRenderer mR = cluster.AddComponent<MeshRenderer>();
                if (!castShadows) { mR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
                mR.material = cluster.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
                CombineChildren.combine(cluster, destroyOriginal: true);
            }
        }
    }

}
