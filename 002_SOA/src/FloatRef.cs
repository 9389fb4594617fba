/*
 * Serializable float that reads either its own constant or a shared variable.
 */
using System;
using UnityEngine;

namespace SOA
{
    [Serializable]
    public class FloatRef
    {
        public FloatRef()
        {
            
        }

        public FloatRef(float value)
        {
            UseConstant = true;
            ConstantValue = value;
        }
        
        public float Value
        {
            // Falls back to the constant when no variable is assigned, even if UseConstant is off.
            get { return !UseConstant && var != null ? var.Value : ConstantValue; }
        }

        public bool UseConstant = true;
        public float ConstantValue;
        public FloatVar var;

        public static implicit operator float(FloatRef @ref)
        {
            return @ref.Value;
        }
    }
}
