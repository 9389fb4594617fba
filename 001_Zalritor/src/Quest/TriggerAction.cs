/*
 * Invokes action when a collider whose tag is listed in colliderTags enters this trigger, then
 * invokes delayedAction after delay seconds through a coroutine. Each qualifying entry starts its
 * own coroutine, so several entries in quick succession each produce a delayed call.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace Quest
{
    public class TriggerAction : MonoBehaviour
    {
        [Header("Which Tags Should Collide?")] public System.Collections.Generic.List<string> colliderTags;
        [SpaceAttribute(30)] public UnityEvent action;

        [Header("Delayed Action")] public float delay = 1;
        public UnityEvent delayedAction;

        void OnTriggerEnter(Collider col)
        {
            if (colliderTags.Contains(col.gameObject.tag))
            {
                action?.Invoke();

                if (delayedAction != null)
                {
                    StartCoroutine(DoDelayedAction());
                }
            }
        }

        private IEnumerator DoDelayedAction()
        {
            yield return new WaitForSeconds(delay);
            delayedAction?.Invoke();
        }
    }

}
