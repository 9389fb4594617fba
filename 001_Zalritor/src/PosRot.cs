/*
 * Value type that holds a position vector and a rotation together.
 */
using UnityEngine;

public struct PosRot
{
    public PosRot(Vector3 pos, Quaternion rot)
    {
        this.pos = pos;
        this.rot = rot;
    }

    public Vector3 pos;
    public Quaternion rot;
}
