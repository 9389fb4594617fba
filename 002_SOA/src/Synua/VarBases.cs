// The Synua.Core.SOA bases the SOA variables derive from.
using System;
using UnityEngine;

namespace Synua.Core.SOA
{
    /// <summary>
    /// Abstract asset-backed bool holder: a derived class supplies the storage behind Value and
    /// decides when OnValueChanged fires, so callers can depend on this base alone.
    /// </summary>
    public abstract class BoolVarBase : ScriptableObject
    {
        public abstract event Action<bool> OnValueChanged;
        public abstract bool Value { get; set; }
    }

    /// <summary>
    /// The int, float and string bases below keep the same Value-plus-event shape, each for its own
    /// type.
    /// </summary>
    public abstract class IntVarBase : ScriptableObject
    {
        public abstract event Action<int> OnValueChanged;
        public abstract int Value { get; set; }
    }

    public abstract class FloatVarBase : ScriptableObject
    {
        public abstract event Action<float> OnValueChanged;
        public abstract float Value { get; set; }
    }

    public abstract class StringVarBase : ScriptableObject
    {
        public abstract event Action<string> OnValueChanged;
        public abstract string Value { get; set; }
    }
}
