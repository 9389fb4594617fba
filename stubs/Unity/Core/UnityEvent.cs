// Stand-in for UnityEngine.Events (UnityEvent with listeners added in code; a copy made by Instantiate keeps them).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal List<Delegate> calls = new();
        public void RemoveAllListeners() => calls.Clear();
        internal UnityEventBase CloneEvent() { var c = (UnityEventBase)MemberwiseClone(); c.calls = new List<Delegate>(calls); return c; }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.RemoveAll(d => d.Equals(call));
        /// <summary>
        /// Only the code-added listeners run, whereas Unity's Invoke also calls the persistent
        /// listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(d => d.Equals(call));
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}
