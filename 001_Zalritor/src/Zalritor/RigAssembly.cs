/*
 * The bones of a soldier rig, in a fixed order shared by the live soldier and its ragdoll, so a hit on
 * one bone of the soldier can be replayed on the same bone of the ragdoll (joints[0] is the root).
 */
using UnityEngine;

namespace Zalritor
{
    public class RigAssembly : MonoBehaviour
    {
        public Transform[] joints = new Transform[0];

        /// Index of the joint that t is or belongs to (its nearest joint ancestor); -1 if none.
        public int getID(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                int i = System.Array.IndexOf(joints, t);
                if (i >= 0) return i;
            }
            return -1;
        }
    }
}
