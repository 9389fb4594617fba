/*
 * Floats a rigidbody at Game.s.waterY minus offsetY. Below that level, each physics step pushes it
 * up in proportion to depth, damps its vertical speed and its spin, and turns it part way upright
 * (its up axis toward the world's), keeping its heading.
 */
using Zalritor;
using UnityEngine;

public class BuoyancySimple : MonoBehaviour {

   

    public float offsetY;
    public float force = 5;
    public float damp = 0.98f;
    public float uprightForce = 0.01f;
    public float angDamp = 0.005f;

    private Game g;
    private Transform tf;
    private Rigidbody rb;
    private Vector3 addForce = Vector3.zero;
  
    private float waterY;
    private Transform waterTrans;
    // Use this for initialization
    void Start ()
    {
        g = Game.s;
        tf = transform;
        rb = GetComponent<Rigidbody>();

        addForce = Vector3.up * rb.mass * force;

        waterY = g.waterY;
        waterY -= offsetY;
    }

    void FixedUpdate()
    {
        float yDelta = rb.position.y - waterY;

        if(yDelta < 0)
        {
            // The push is depth times mass times force squared, because addForce already holds one
            // force factor: mass 2, force 5 and 0.5 below gives 25 upward.
            rb.AddForce(-yDelta * addForce * force);
            rb.linearVelocity = rb.linearVelocity.newY(rb.linearVelocity.y * damp); 


            Quaternion oldRot = rb.rotation;
            tf.rotation = Quaternion.FromToRotation(tf.up, Vector3.up) * tf.rotation;
            tf.rotation = Quaternion.Slerp(oldRot, tf.rotation, -yDelta * uprightForce);
 
            // yDelta is negative here, so at 2 units deep with angDamp 0.005 the spin is scaled by
            // 0.99.
            rb.angularVelocity *= 1 + yDelta * angDamp;
        }
     }
}
