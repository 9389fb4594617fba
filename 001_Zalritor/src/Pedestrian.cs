/*
 * Runs a NavMesh pedestrian that shows one randomly chosen child model and wanders with the Wander
 * component. revive switches the Wander, NavMeshAgent and Animator components on and teleports the
 * pedestrian. getEaten switches the same components off. Once a second, the model is hidden when
 * it is more than 80 units from the main camera and shown again when it comes closer.
 */
using UnityEngine;
using UnityEngine.AI;
using Zalritor;

[RequireComponent(typeof(Wander))]
[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class Pedestrian : MonoBehaviour
{
    private GameObject childTypeObj;
    private float cullDist = 80;
    private Wander wander;
    private NavMeshAgent agent;
    private Animator anim;
    private Rigidbody rb;
    private bool componentsEnabled = true;
    private bool isVisible = true;
    private Camera cam;

    void Awake()
    {
        wander = GetComponent<Wander>();
        agent = GetComponent<NavMeshAgent>();
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();

        cam = Camera.main;
        // The distance check runs once a second, starting 1.1 seconds in, instead of every frame.
        InvokeRepeating("slowUpdate", 1.1f, 1f);
    }

    void Start()
    {
        // Integer Random.Range excludes its upper bound, so with 4 children the index is 0 to 3.
        childTypeObj = transform.GetChild(Random.Range(0, transform.childCount)).gameObject;
        childTypeObj.SetActive(true);
        revive();
    }

    void enableComponents(bool b)
    {
        wander.enabled = b;
        agent.enabled = b;
        anim.enabled = b;
        componentsEnabled = b;
    }

    public void getEaten()
    {
        enableComponents(false);
    }

    public void revive()
    {
        // The components must be on before teleporting, because the warp and the next destination
        // go through the NavMeshAgent.
        enableComponents(true);
        wander.teleportToRandomLocation(200);
    }

    void slowUpdate()
    {
        // Visibility changes only when the 80-unit line is crossed, so SetActive is not called
        // every second. Only the model child is hidden, so the agent keeps moving.
        if (Vector3.Distance(transform.position, cam.transform.position) > cullDist)
        {
            if (isVisible)
            {
                isVisible = false;
                childTypeObj.SetActive(false);
            }
        }
        else
        {
            if (!isVisible)
            {
                isVisible = true;
                childTypeObj.SetActive(true);
            }
        }
    }

}
