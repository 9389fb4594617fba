/*
 * Raises onEnter or onExit for trigger contacts, storing the other collider in otherCol first so
 * that listeners can read it.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerEvent : MonoBehaviour
{
    public Collider otherCol { get; private set; }

    public UnityEvent onEnter;
    public UnityEvent onExit;

    void OnTriggerEnter(Collider other)
    {
        otherCol = other;
        onEnter.Invoke();
    }

    void OnTriggerExit(Collider other)
    {
        otherCol = other;
        onExit.Invoke();
    }
}
