/*
 * Detaches from its parent, then follows targetRB's pose each physics step, either snapping or
 * easing, shifted by offsetPos along its own axes. delayStart puts off the detach and
 * the following by 0.01 seconds.
 */
using UnityEngine;

public class SmoothFollowRB : MonoBehaviour
{
    public Vector3 offsetPos;
    public Rigidbody targetRB;
    public float moveRate = 1;
    public float rotateRate = 1;
    public bool instantRate;
    public bool delayStart = false;
   
    private bool isActive = false;

    private Transform tf;

    void Start ()
    {
        tf = transform;

        if (delayStart) Invoke("doStart", 0.01f);
        else doStart();
    }

    void doStart()
    {
        tf.parent = null;

        isActive = true;
    }

	void FixedUpdate ()
    {
        if (!isActive) return;

        // position

        if (instantRate)
        {
            tf.position = targetRB.position;
            tf.rotation = targetRB.rotation;
            tf.Translate(offsetPos);
        }
        else
        {
            // moveRate and rotateRate are fractions per step: 1 matches the target at once, and
            // 0.1 closes a tenth of the gap to the target shifted by offsetPos.
            tf.rotation = Quaternion.Slerp(tf.rotation, targetRB.rotation, rotateRate);
            tf.position = Vector3.Lerp(tf.position, targetRB.position + tf.rotation * offsetPos, moveRate);
        }
    }
}
