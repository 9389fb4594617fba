/*
 * Drives the main camera's transform, not this object's, to trail a rigidbody target. reset snaps
 * the camera behind the target's facing, and FixedUpdate eases it along the travel direction at a
 * rate that grows with speed.
 */
using UnityEngine;

public class CamFollowMe : MonoBehaviour {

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
        tf = Camera.main.transform;
    }

    /// <summary>
    /// Snaps instantly with no easing, using the target's forward axis instead of its velocity; tf
    /// must already be set by Start.
    /// </summary>
    public void reset(){
        Vector3 forward = target.forward;
        tf.position = target.position - forward * dist + Vector3.up * height;
        Vector3 lookAhd = target.TransformVector( localAimOffset.ClampY0() ) + Vector3.up * lookWorldUp;
        lookAhd += forward;
        tf.LookAt( target.position + lookAhd );
    }

    void Update() {
        
    }
    /// <summary>
    /// Last valid travel direction, kept so the camera holds its offset when the target stops.
    /// </summary>
    Vector3 prevNormVel = Vector3.zero;
    void FixedUpdate() {
        float rbVel = targetRB.linearVelocity.magnitude;
        Vector3 vel = targetRB.linearVelocity.normalized;
        // A normalized vector shorter than about 1 means the velocity was zero or too small to
        // normalize, so the previous direction is reused.
        if(vel.magnitude < 0.98f){
            vel = prevNormVel;
        }
        prevNormVel = vel;
        // The follow rate is speed times a tenth of the square root of the target's speed: at 4
        // m/s with speed 1 that is 0.2, at 100 m/s it reaches 1 and snaps, and at rest the camera
        // stays put.
        tf.position = Vector3.Lerp(tf.position, target.position - vel * dist + Vector3.up * height, speed * (Mathf.Sqrt(rbVel)*0.1f));
        Quaternion qnow = tf.rotation;

        Vector3 lookAhd = target.TransformVector(localAimOffset.ClampY0()) + Vector3.up * lookWorldUp;
        lookAhd += ( vel * rbVelInfluence );
        tf.LookAt( target.position + lookAhd );
        tf.rotation = Quaternion.Slerp( qnow, tf.rotation, lookRate );
    }
}
