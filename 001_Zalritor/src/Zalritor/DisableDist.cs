/*
 * Turns a set of GameObjects and behaviours on or off by this object's distance from the main
 * camera. Start sets up a check every checkRate seconds, or runs it once when checkRate is zero or
 * less. Distances are compared squared, and the MaxDist setter and Start keep maxDistSqr in step
 * with maxDist. When the object has a PlayerEntity that is not alive, the check leaves everything
 * as it is.
 */
using UnityEngine;

namespace Zalritor
{
public class DisableDist : ExposableMonobehaviour
{
    public GameObject[]    objs;
    public MonoBehaviour[] components;
    public float           checkRate = 1;
    [SerializeField ]
    [HideInInspector]
    private float          maxDist;
    private float          maxDistSqr;
    [ExposeProperty]
    public  float          MaxDist {
        get {
            return maxDist;
        }
        set {
            maxDist = value;
            // Storing the square lets slowUpdate skip a square root: MaxDist 50 gives 2500.
            maxDistSqr = MaxDist * MaxDist;
        }
    }

    private Transform      tf;
    private Transform      camTF;
    private PlayerEntity   pentity;
    private bool           hasPentity;

    void Start()
    {
        tf = transform;
        camTF = Camera.main.transform;
        maxDistSqr = MaxDist * MaxDist;
        pentity = GetComponent<PlayerEntity>();
        hasPentity = pentity;
        if ( checkRate > 0 )
            InvokeRepeating( "slowUpdate", 0, checkRate );
        else
            slowUpdate();
    }

    private void slowUpdate()
    {
        if ( hasPentity && !pentity.isAlive )
            return;
        // The comparison is strictly greater, so an object exactly at MaxDist stays enabled.
        if ( ( tf.position - camTF.position ).sqrMagnitude > maxDistSqr )
        {
            for ( int i = 0; i < objs.Length; ++i )
                objs[i].SetActive( false );
            for ( int i = 0; i < components.Length; ++i )
                components[i].enabled = false;
        }
        else
        {
            for ( int i = 0; i < objs.Length; ++i )
                objs[i].SetActive( true );
            for ( int i = 0; i < components.Length; ++i )
                components[i].enabled = true;
        }
    }
}
}
