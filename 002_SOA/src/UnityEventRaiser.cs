/*
 * Actions configured in the inspector fire on every enable, including re-enables after being
 * disabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SOA
{
    // Stores a UnityEvent and raises it OnEnable.
    public class UnityEventRaiser : MonoBehaviour
    {
        public UnityEvent OnEnableEvent;
        
        public void OnEnable()
        {
            OnEnableEvent.Invoke();
        }
    }
}
