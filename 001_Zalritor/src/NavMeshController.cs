/*
 * A bot that, once enabled, steers its NavMeshAgent toward a point 1.7 units below the main camera
 * once per second. On its first tick it warps onto the nearest navmesh point. Each instance takes
 * the next id from a static counter, and that id sets both its speed and how far it fans out near
 * the camera. Any Rigidbody on the object or a parent is kept kinematic and frozen so that only
 * the agent moves it. Awake disables the component, so other code must enable it to start the
 * loop.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class NavMeshController : MonoBehaviour {
    NavMeshAgent agent;
    Rigidbody rb;
    /// <summary>
    /// Shared by all instances and incremented in init, so ids start at 1 and are never reused,
    /// even after an instance is destroyed.
    /// </summary>
    static int cID = 0;
    int id;
    bool inited;

    Camera cam;

    bool posInited = false;
    bool spreadOut = false;

    float timeStartedSpreadingOut;


    void Awake() {
        // Keeps init and the repeating slowUpdate from running until something enables the
        // component.
        enabled = false;
    }

    void init() {
        inited = true;
        id = ++cID;
        agent = GetComponent<NavMeshAgent>();
        // Later bots move faster: id 1 gets speed 0.5, id 4 gets 2.
        agent.speed = id / 2f;
        cam = Camera.main;
        rb = GetComponent<Rigidbody>();
        // unity5 hack: the rigidbody may sit on a parent object
        if (!rb) {
            rb = gameObject.GetComponentInParent<Rigidbody>();
        }
        if (rb) {
            rb.isKinematic = true;
            print("NavMeshController rb.isKinematic = " + rb.isKinematic);
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
        }
    }

    void OnEnable() {
        if (!inited) init();
        // The first tick runs after 0.1 s, then one runs every second until OnDisable cancels it.
        InvokeRepeating("slowUpdate", .1f, 1f);
    }

    void OnDisable() {
        CancelInvoke();
    }

    // find a good starting position for this bot
    public bool placeOnNearestNavMeshPoint() {
        Vector3 p = transform.position;
        NavMeshHit hit;
        // With an infinite radius, any point on any area qualifies, so this fails only when no
        // navmesh is found at all.
        bool sampleSuccess = NavMesh.SamplePosition(p, out hit, Mathf.Infinity, NavMesh.AllAreas);
        if (sampleSuccess) {
            agent.Warp(hit.position);
            return true;
        }
        return false;
    }


    void FixedUpdate() {
        if (rb) {
            // Copies the agent-driven transform into the rigidbody every physics step so the two
            // stay in step.
            rb.position = transform.position;
            rb.isKinematic = true;
            print("NavMeshController rb.isKinematic = " + rb.isKinematic);
            rb.constraints = RigidbodyConstraints.FreezeAll;
        }
    }

    void slowUpdate() {
        if (gameObject.activeInHierarchy == false) return;

        // Retries on every tick until sampling succeeds.
        if (false == posInited) {
            // place bot on a valid position close to the target, which should be inside 
            // the NavMesh space.
            if (placeOnNearestNavMeshPoint()) posInited = true;
            else print("OOPS!  Cannot find nearest navmesh point!");
        }
        // all follow the camera.
        // Mod positions so we get an even gradien of followers.
        Vector3 dest = cam.transform.position + Vector3.down * 1.7f;

        // re-adjust agent if they are too close.
        // Set Destination doesn't work if the pos and dest are too close to each other.
        //From the docs:  Note that the active path is cleared if the nearest point to the position is not an accessible point.
        float dist = Mathf.Abs(transform.position.y - dest.y); // dist to cam
        Vector3 offset = Vector3.zero;
        // Only the vertical gap counts, so a bot at the camera's target height spreads out however
        // far away it is horizontally.
        if (dist < 1f) {
            if (!spreadOut) {
                spreadOut = true;
                // Records the start only on entry, so the offset grows from zero.
                timeStartedSpreadingOut = Time.time;
            }
            // Even ids go 4 units to the camera's right and odd ids go 4 to its left. Each id then
            // adds id*3 along the forward vector, so id 2 ends up 4 right and 6 forward.
            if (id % 2 == 0) {
                offset += cam.transform.right * 4f;
            } else {
                offset -= cam.transform.right * 4f;
            }
            offset += (cam.transform.forward * (id * 3)).ClampY0();
            // t is elapsed time times 0.1, and Lerp clamps it at 1, so the offset reaches full
            // size after 10 s. After 5 s it is at half size.
            offset = Vector3.Lerp(Vector3.zero, offset, (Time.time - timeStartedSpreadingOut) * .1f);
            dest += offset;
        } else spreadOut = false;
        agent.SetDestination(dest);
    }
}
