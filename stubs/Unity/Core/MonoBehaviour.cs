// Stand-in for UnityEngine.Behaviour, MonoBehaviour, coroutines and yield instructions (run by EngineHost's frame loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb && go != null && EngineHost.building == 0) EngineHost.Refresh(mb); }
        }
        public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, on, startQueued;
        public static void print(object message) => Debug.Log(message);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = EngineHost.Msg(GetType(), methodName);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called."); return; }
            EngineHost.invokes.Add(new EngineHost.Inv { mb = this, name = methodName, at = Time._time + time, rate = repeatRate });
        }
        public void CancelInvoke() => EngineHost.invokes.RemoveAll(i => i.mb == (object)this);
        public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(i => i.mb == (object)this && i.name == methodName);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCo(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return EngineHost.StartCo(this, e, methodName);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineHost.StopCo(routine); }
        public void StopCoroutine(string methodName) { foreach (var c in EngineHost.cos.Where(c => c.owner == this && c.method == methodName).ToList()) EngineHost.StopCo(c); }
        public void StopAllCoroutines() { foreach (var c in EngineHost.cos.Where(c => c.owner == this).ToList()) EngineHost.StopCo(c); }
    }

    public partial class YieldInstruction { }
    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new();
        internal bool done;
        internal object wait;
        internal double until;
        internal int frame;
    }
    public sealed partial class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
}
