/*
 * Three binders, for float, integer and bool values, each push a value into the animator parameter
 * whose hash the base class computed, using the matching Animator setter.
 */
using UnityEngine;

namespace SOA
{

    public class AnimatorFloatBinder : AnimatorParamBinderBase
    {
        [SerializeField] FloatVar source;
        void OnEnable()
        {
            source.OnValueChanged += Set;
            Set(source.Value);
        }
        void OnDisable()
        {
            source.OnValueChanged -= Set;
        }
        /// <summary>
        /// Does nothing when no animator is assigned, so an unset reference fails quietly instead
        /// of throwing.
        /// </summary>
        void Set(float v)
        {
            if (animator != null)
            {
                animator.SetFloat(hash, v);
            }
        }
    }

    public class AnimatorIntBinder : AnimatorParamBinderBase
    {
        [SerializeField] IntVar source;
        void OnEnable()
        {
            source.OnValueChanged += Set;
            Set(source.Value);
        }
        void OnDisable()
        {
            source.OnValueChanged -= Set;
        }
        void Set(int v)
        {
            if (animator != null)
            {
                animator.SetInteger(hash, v);
            }
        }
    }

    public class AnimatorBoolBinder : AnimatorParamBinderBase
    {
        [SerializeField] BoolVar source;
        void OnEnable()
        {
            source.OnValueChanged += Set;
            Set(source.Value);
        }
        void OnDisable()
        {
            source.OnValueChanged -= Set;
        }
        void Set(bool v)
        {
            if (animator != null)
            {
                animator.SetBool(hash, v);
            }
        }
    }
}
