/*
 * Keeps capsule (this object's own when none is assigned) shaped like otherCapsule by copying center,
 * radius and height at Start and on every physics step; otherCapsule must be assigned.
 */
using UnityEngine;

public class MatchCapsule : MonoBehaviour
{
    public CapsuleCollider capsule;
    public CapsuleCollider otherCapsule;


    void Start()
    {
        if (capsule == null) capsule = GetComponent<CapsuleCollider>();
        copyOtherCapsule();
    }

    void copyOtherCapsule()
    {
        capsule.center = otherCapsule.center;
        capsule.radius = otherCapsule.radius;
        capsule.height = otherCapsule.height;
    }

    private void FixedUpdate()
    {
        copyOtherCapsule();
    }
}
