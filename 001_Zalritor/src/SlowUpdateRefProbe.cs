/*
 * Re-renders the reflection probe on this object right away and then every updateInterval seconds,
 * for as long as the object stays active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ReflectionProbe))]
public class SlowUpdateRefProbe : MonoBehaviour
{
    public float updateInterval = 4;
    private ReflectionProbe refProbe;

	// Use this for initialization
	void Start ()
    {
        refProbe = GetComponent<ReflectionProbe>();
         
        StartCoroutine(SlowUpdate());
    }


    IEnumerator SlowUpdate()
    {
        while (true)
        {
            refProbe.RenderProbe();

            // WaitForSeconds uses scaled time, so a time scale of zero pauses the refreshes.
            yield return new WaitForSeconds(updateInterval);
        }
    }
}
