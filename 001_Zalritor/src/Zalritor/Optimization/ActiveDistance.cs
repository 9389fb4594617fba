/*
 * Every half second from start, each listed object is compared with the main camera by squared
 * distance against the squared range, and only objects strictly inside the range stay active.
 */
using UnityEngine;

namespace Zalritor.Optimization
{
    public class ActiveDistance : MonoBehaviour
    {
        public float range = 100.0f;
        public GameObject[] objs;
        private float sqrRange;
        private Transform camTF;

        void Start () {
            camTF = Camera.main.transform;

            InvokeRepeating("slowUpdate", 0f, 0.5f);
        }

        void slowUpdate() {
            sqrRange = range*range;
            foreach (GameObject obj in objs) {
                var dist = (obj.transform.position - camTF.position).sqrMagnitude;
                bool isInRange = (dist) < sqrRange;
                obj.SetActive(isInRange);
            }
        }
    }
}
