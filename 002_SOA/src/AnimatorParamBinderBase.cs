/*
 * Base for components that drive one animator parameter: the parameter name is hashed once in
 * Awake, and hashed again on inspector edits while an animator is assigned.
 */
using UnityEngine;

namespace SOA
{
    public abstract class AnimatorParamBinderBase : MonoBehaviour
    {
        [SerializeField] protected Animator animator;
        [SerializeField] protected string parameterName;
        protected int hash;

        protected virtual void Awake()
        {
            hash = Animator.StringToHash(parameterName);
        }

        protected virtual void OnValidate()
        {
            if (animator != null)
            {
                hash = Animator.StringToHash(parameterName);
            }
        }
    }
}
