// Stand-in for UnityEngine.Object and ScriptableObject (identity, destroyed-is-null, Instantiate/Destroy/Find through EngineHost).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string _name = "";
        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : _name;
            set { if (this is Component c && c.go != null) c.go.name = value; else _name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.id = ++nextId; return o; }

        public static Object Instantiate(Object original) => EngineHost.Clone(original, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Clone(original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineHost.Clone(original, position, rotation);
        public static void Destroy(Object obj, float t = 0f) { if (obj) EngineHost.pendingDestroy.Add((obj, Time._time + t)); }
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g == null) return;
            if (g.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.ddol = true;
        }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)   // an array of the type asked for, as Unity gives
        {
            var found = EngineHost.Find(type, includeInactive).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(typed, 0);
            return typed;
        }
        public static Object FindObjectOfType(Type type, bool includeInactive = false) => EngineHost.Find(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => EngineHost.Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => (T)EngineHost.Find(typeof(T), includeInactive).FirstOrDefault();
    }

    public partial class ScriptableObject : Object
    {
        internal bool awoken, on;
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.InitSerialized(so, 0);
            EngineHost.AddSO(so);
            return so;
        }
    }
}
