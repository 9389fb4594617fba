/*
 * Switches off the object's Renderer at start, so it is invisible while its other components keep
 * running.
 */
using UnityEngine;

public class DisableRenderer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Renderer>().enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
