using UnityEngine;
using UnityEngine.Serialization;

namespace SOA
{
    public class AnimatorVarSetter : MonoBehaviour
    {
        [Tooltip("Variable to read from and send to the Animator as the specified parameter.")]
        [FormerlySerializedAs("Variable")] public FloatVar var;
        [Tooltip("Animator to set parameters on.")]
        public Animator animator;
        [Tooltip("Name of the parameter to set with the value of Variable.")]
        public string ParameterName;
        [SerializeField]
        private int parameterHash;

#if UNITY_EDITOR
        private void OnValidate()
        {
            parameterHash = Animator.StringToHash(ParameterName);
            if (animator != null && var != null)
                animator.SetFloat(parameterHash,var.Value);
        }
#endif
    }
}
