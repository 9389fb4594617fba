/*
 * Keeps a fixed pool of physics chunks for skid debris and reuses them in a ring. Start
 * instantiates totalSkidChunks copies under one parent, parks them far below the world and puts
 * their bodies to sleep. spawnDebri moves the next chunk in the ring to a point, sizes it and
 * launches it, and FixedUpdate adds extra downward acceleration to every awake chunk. spawnDebri
 * depends on Start having built the pool.
 */
using UnityEngine;

namespace Zalritor
{
public class DebriManager : MonoBehaviour
{
    public  static   DebriManager    s;
    public  bool           skidChunksEnabled = true;
    public  GameObject     skidChunkPrefab;
    public  int            totalSkidChunks = 64;
    public  float          drag;
    public  float          xtraGrav = 8;
    private float          physicsGravMag;
    private Vector3        gravityDir = Vector3.down;
    private GameObject[]   skidChunks;
    private Rigidbody[]    rbs;
    private int            cSkidChunk;
    private Transform      worldTF;

    void Awake()
    {
        s = this;
    }

    void Start()
    {
        if ( !skidChunksEnabled )
            return;
        physicsGravMag = Physics.gravity.magnitude;
        Transform parentTF = new GameObject( "SkidChunks" ).transform;
        skidChunks = new GameObject[totalSkidChunks];
        rbs = new Rigidbody[totalSkidChunks];
        for ( int i = 0; i < skidChunks.Length; ++i )
        {
            skidChunks[i] = Instantiate( skidChunkPrefab );
            skidChunks[i].transform.parent = parentTF;
            // Each chunk is parked at its own depth (9999, 10000, …), so the pooled bodies do not
            // overlap.
            skidChunks[i].transform.position = Vector3.down*(i+9999);
            Rigidbody rb = skidChunks[i].GetComponent<Rigidbody>();
            rb.linearDamping = drag;
            rbs[i] = rb;
            rb.Sleep(); // start disabled
        }
    }

    private void FixedUpdate()
    {
        if ( xtraGrav > 0 && rbs != null )
        {
            // Extra gravity is xtraGrav multiples of the scene's gravity strength: 8 × 9.81 adds
            // about 78.5 m/s² downward on top of normal gravity.
            Vector3 gravForce = gravityDir * xtraGrav * physicsGravMag;
            for ( int i = 0; i < rbs.Length; ++i )
            {
                if ( !rbs[i].IsSleeping() )
                {
                	rbs[i].AddForce( gravForce, ForceMode.Acceleration );
                }
            }
        }
    }

    public void spawnDebri( Vector3 pos, float scale, Vector3 vel ) 
    {
        // Example: an input of 1 becomes 0.2, then a random value from 0.2 to 0.4, then is
        // multiplied by worldScaleCoef.
        scale *= 0.2f;
        if ( !skidChunksEnabled )
            return;
        scale += Random.value * scale;
        if ( GameData.s )
            scale *= GameData.s.settings.worldScaleCoef;
        // Wrapping to zero reuses the oldest chunk once all of them have been handed out.
        if ( cSkidChunk >= skidChunks.Length )
            cSkidChunk = 0;
        skidChunks[cSkidChunk].transform.position = pos;
        skidChunks[cSkidChunk].transform.localScale = new Vector3( scale, scale, scale );
        Rigidbody rb = skidChunks[cSkidChunk].GetComponent<Rigidbody>();
        // Velocity and mass both scale with chunk size, so smaller chunks fly slower and weigh
        // less.
        rb.linearVelocity = vel * scale;
        rb.mass = scale;
        if ( Framerate.s )
        {
            // Chunks spawned while the average frame rate is below 50 pass through everything.
            if ( Framerate.s.fpsAvg < 50 )
                rb.detectCollisions = false;
            else
                rb.detectCollisions = true; // dangerous: stuck in wall bug
        }
        cSkidChunk++;
    }
}
}
