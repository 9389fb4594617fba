/*
 * Switches the listed GameObjects and components on while the main camera is within MaxDist of
 * this object and off beyond it. The check repeats every checkRate seconds, or runs only once at
 * Start when checkRate is zero or negative.
 */
using UnityEngine;

public class DisableCamDist : MonoBehaviour
{
    //------------------------------------------------------------------------------
    // Public Variables
    //------------------------------------------------------------------------------
    
    public GameObject[] objs;
    public Behaviour[] components;
    public float MaxDist = 15;
    public float checkRate = 1;
    
    float maxDistSqr;
    Transform tf;
    Transform camTF;

    void Start()
    {
        tf = transform;
        camTF = Camera.main.transform;
        // The limit is squared once so each check compares squared lengths and skips a square
        // root; a MaxDist of 15 gives 225.
        maxDistSqr = MaxDist * MaxDist;
        if (checkRate > 0)
            InvokeRepeating("slowUpdate", 0, checkRate);
        else
            slowUpdate();
    }

    void slowUpdate()
    {
        float distSqr = (tf.position - camTF.position).sqrMagnitude;
        // A camera exactly at MaxDist counts as near, because only a greater distance switches
        // things off.
        if (distSqr > maxDistSqr)
        {
            for (int n = 0; n < objs.Length; n++)
                objs[n].SetActive(false);
            for (int n = 0; n < components.Length; n++)
                components[n].enabled = false;
            return;
        }
        for (int n = 0; n < objs.Length; n++)
            objs[n].SetActive(true);
        for (int n = 0; n < components.Length; n++)
            components[n].enabled = true;
    }
}
