/*
 * Each LateUpdate, pulls a transform back toward the local pose captured in Awake, by the fraction
 * in suppressAmount; at 0 the transform is left alone.
 */
using UnityEngine;

namespace Zalritor
{
    public class SuppressibleObj : MonoBehaviour
    {
        private Vector3 startLocalPos;
        private Quaternion startLocalRot;
        [Range(0f, 1f)] public float suppressAmount;
        private void Awake()
        {
            startLocalPos = transform.localPosition;
            startLocalRot = transform.localRotation;
        }

        private void LateUpdate()
        {
            if (suppressAmount > 0)
            {
                // The fraction applies per frame, so 0.9 closes 90% of the remaining gap each
                // frame, after Update-time movement.
                transform.localPosition = Vector3.Lerp(transform.localPosition, startLocalPos, suppressAmount);
                transform.localRotation = Quaternion.Slerp(transform.localRotation, startLocalRot, suppressAmount);
            }
        }
    }
}
