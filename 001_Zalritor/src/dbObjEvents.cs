/*
 * Prints each lifecycle callback with this component's string form, which shows the order in which
 * Awake, OnEnable, Start, OnDisable and OnDestroy run.
 */
using UnityEngine;

public class dbObjEvents : MonoBehaviour
{
    void Awake()
    {
        print($"Awake {this}");
    }
    
    
    // Start is called before the first frame update
    void Start()
    {
        print($"Start {this}");
    }

    void OnEnable()
    {
        print($"OnEnable {this}");
    }

    private void OnDisable()
    {
        print($"OnDisable {this}");
    }

    private void OnDestroy()
    {
        print($"OnDestroy {this}");
    }
}
