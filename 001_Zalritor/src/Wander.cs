/*
 * Makes a NavMesh agent roam by picking random reachable points within its own wanderRadius.
 * Setting isWalking also sets the animator flag. Every half second, SlowUpdate checks for arrival
 * and schedules the next destination with Invoke. It then sets the walk animation from how far the
 * agent actually moved. teleportToRandomLocation warps the agent near the world origin and starts
 * the cycle again.
 */
using UnityEngine;
using UnityEngine.AI;

public class Wander : MonoBehaviour
{
    public Animator animator { get; private set; }
    private float minYDistFromStartPos = 2;
    private float minRadius = 20, maxRadius = 100, wanderRadius;
    private bool _isWalking;
    /// <summary>
    /// Writing this also sets the animator's isWalking flag, so animator must be fetched first, as
    /// Awake does.
    /// </summary>
    public bool isWalking
    {
        get
        {
            return _isWalking;
        }
        set
        {
            _isWalking = value;
            animator.SetBool("isWalking", _isWalking);
        }
    }
    private NavMeshAgent agent;
    private Vector3 prevPos;
	private float slowUpdateTime = 0.5f;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        // Each wanderer keeps one fixed radius, between 20 and 100 units, for all of its
        // destinations.
        wanderRadius = Random.Range(minRadius, maxRadius);
        isWalking = false;
        InvokeRepeating("SlowUpdate", slowUpdateTime, slowUpdateTime);
    }

    public void NewDestination()
    {
        // Scheduled calls can arrive after getEaten has disabled this script or the agent, and
        // they then leave the pedestrian where it is.
        if (!isActiveAndEnabled || !agent.isActiveAndEnabled)
        {
            return;
        }
        Vector3 finalPosition = RandomNavSphere(transform.position, wanderRadius, -1);
        agent.SetDestination(finalPosition);
        isWalking = true;
    }

    public void teleportToRandomLocation(float area)
    {
        Vector3 newPos = RandomNavSphere(Vector3.zero, area, -1);
        // Points more than 2 units above or below y = 0 are rejected. The pedestrian then stays
        // where it is and no destination is scheduled.
        if (Mathf.Abs(newPos.y) > minYDistFromStartPos)
        {
            print("OOPS!  newPos.y>minYDistFromStartPos  " + newPos.y + ">" + minYDistFromStartPos);
            return;
        }
        agent.Warp(newPos);
        isWalking = false;
        // Integer Random.Range gives a wait of 0 to 3 whole seconds before walking.
        Invoke("NewDestination", Random.Range(0, 4));
    }

    public Vector3 RandomNavSphere(Vector3 origin, float dist, int layermask)
    {
        Vector3 randDirection = Random.insideUnitSphere * dist;
        randDirection += origin;
        NavMeshHit navHit;
        // An area mask of -1 accepts every NavMesh area. The nearest NavMesh point within dist of
        // the random point becomes the result.
        NavMesh.SamplePosition(randDirection, out navHit, dist, layermask);
        return navHit.position;
    }

    void SlowUpdate()
    {
        if (!isActiveAndEnabled || !isWalking)
        {
            return;
        }
        float newPosDiffFromPreviousPos = Vector3.Distance(transform.position, prevPos);
        // Within 4 units counts as arrived, and the next destination follows after 1 or 2 seconds.
        if (Vector3.Distance(transform.position, agent.destination) < 4)
        {
            isWalking = false;
            Invoke("NewDestination", Random.Range(1, 3));
        }
        // This overwrites the flag the setter wrote, so the animation follows real movement. A
        // move of under 0.01 units in half a second shows as standing, even while isWalking is
        // true.
        animator.SetBool("isWalking", newPosDiffFromPreviousPos > 0.01f);
        prevPos = transform.position;
    }

}
