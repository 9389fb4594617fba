/*
 * Holds a rigidbody fixed in place until something hits it. It then spawns an optional effect at
 * the first contact point, clears every constraint and schedules the object's removal; wakeUp is
 * public, so other code can release it without a collision.
 */
using Zalritor;
using UnityEngine;

public class SleepRBuntilHit : MonoBehaviour
{
    public GameObject fx;
    public float removeAfterSecs = 0;

    private Rigidbody rb;


    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.Sleep();
        // Sleep alone would end at the first contact, so every axis is frozen as well until wakeUp
        // clears them.
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
    }

    private void OnCollisionEnter(Collision col)
    {
        if (Game.s.cFrame < 120) return; // don't move at the beginning
        
        if (fx && col.contacts.Length>0)
        {
            // The effect copy is destroyed two seconds after it appears.
            Destroy(Instantiate(fx, col.contacts[0].point, Quaternion.identity), 2);
        }

        wakeUp();
    }

    
    public void wakeUp()
    {
        if (rb == null) return;

        rb.constraints = RigidbodyConstraints.None;

        // A removeAfterSecs of 0 or less keeps the object forever.
        if (removeAfterSecs > 0) Destroy(gameObject, removeAfterSecs);
    }
}
