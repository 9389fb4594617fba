/*
 * Each physics step, moves this object behind and above a rigidbody target along its direction of
 * travel, and eases its rotation toward a look point ahead of the target.
 */
using UnityEngine;

public class CamFollow : MonoBehaviour {

    public Transform target;
    public Rigidbody targetRB;
    Transform tf;
    public float rbVelInfluence = 0.5f;
    public Vector3 localAimOffset = new Vector3( 0, 0, 1 );
    [SerializeField] float dbTimeScale = 1;
    [SerializeField] float lookRate = 0.2f;
    [SerializeField] float lookWorldUp = 2f;
    [SerializeField] float dist = 4;
    [SerializeField] float height = 4;
    [SerializeField] float speed = 1;

    void Start() {
        tf = transform;
    }

    void Update() {
        
    }
    void FixedUpdate() {
        
        // At zero velocity the normalized vector is zero, so the goal point sits straight above
        // the target at height.
        Vector3 fwd = targetRB.linearVelocity.normalized;
        // Lerp clamps its factor to 0..1, so with the default speed of 1 the position jumps
        // straight to the goal each step.
        tf.position = Vector3.Lerp(tf.position, target.position - fwd * dist + Vector3.up * height, speed);

        Quaternion qnow = tf.rotation;

        Vector3 lookAhd = target.TransformVector(localAimOffset.ClampY0()) + Vector3.up * lookWorldUp;
        // The velocity term scales with the look offset's length, so faster motion pushes the aim
        // further along the travel direction.
        lookAhd += ( targetRB.linearVelocity * lookAhd.magnitude * rbVelInfluence );
        tf.LookAt( target.position + lookAhd );
        // LookAt only computes the full-aim rotation; slerping from the saved rotation turns just
        // lookRate of the way per step, 20% by default.
        tf.rotation = Quaternion.Slerp( qnow, tf.rotation, lookRate );
    }
}
