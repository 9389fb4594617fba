/*
 * Plain value type that holds three float coordinates and has no vector math.
 */
using UnityEngine;

public struct Vec3
{
    public Vec3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float x;
    public float y;
    public float z;
}
