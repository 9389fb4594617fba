/*
 * Moves the object by vel (world space) each physics step and shrinks vel by friction
 * each step; init sets both values.
 */
using UnityEngine;
public class InheritVelocity : MonoBehaviour
{
    public Vector3 vel;
    public float friction;
    private Transform tf;

    private void Awake()
    {
        tf = transform;
    }

    public void init(Vector3 vel, float friction = 0.95f)
    {
        this.vel = vel;
        this.friction = friction;
    }

    void FixedUpdate()
    {
        // With friction 0.95, speed falls to about 0.6 of its start after ten steps.
        vel *= friction;
        tf.Translate(vel * Time.deltaTime, Space.World);
    }
}
