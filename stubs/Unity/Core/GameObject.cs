// Stand-in for UnityEngine.GameObject and Component (component lists, activation, lookups, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> comps = new();
        internal bool self = true, ddol, asset;
        public Transform transform { get; internal set; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform { go = this }; comps.Add(t); transform = t;
            EngineHost.AddGO(this);
        }
        public GameObject gameObject => this;
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>(); g.AddComponent<MeshRenderer>();
            // Plane and Quad get no collider here, whereas Unity gives both a MeshCollider; Cube,
            // Sphere, Capsule and Cylinder get the same collider types as in Unity.
            if (type == PrimitiveType.Cube) g.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) g.AddComponent<SphereCollider>();
            else if (type != PrimitiveType.Plane && type != PrimitiveType.Quad) g.AddComponent<CapsuleCollider>();
            return g;
        }
        public bool activeSelf => self;
        public bool activeInHierarchy => self && !destroyed && (transform._parent == null || transform._parent.go.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool isStatic { get; set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set as a tag and compared or searched for here, whereas Unity rejects
        /// a tag that is not defined in the Tag Manager when it is set or looked up with
        /// CompareTag, FindGameObjectWithTag or FindGameObjectsWithTag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            EngineHost.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1 })
                    if (need != null && !need.IsAbstract && GetComponent(need) == null) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type)) return EngineHost.ReplaceTransform(this, type);
            var c = (Component)Activator.CreateInstance(type, true);
            EngineHost.Attach(this, c, true);
            return c;
        }

        static IEnumerable<GameObject> Tree(GameObject g) { yield return g; foreach (var k in g.transform.kids.ToArray()) foreach (var x in Tree(k.go)) yield return x; }
        IEnumerable<Component> Live => comps.Where(c => !c.destroyed);
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => Live.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Tree(this).Where(g => includeInactive || g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t._parent)
                if (includeInactive || t.go.activeInHierarchy) { var c = t.go.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool anchored = name.StartsWith("/");
            var want = parts.Where(p => p.Length > 0).ToArray();
            if (want.Length == 0) return null;
            foreach (var g in EngineHost.gos.ToArray())
            {
                if (!g.activeInHierarchy || g.name != want[^1]) continue;
                var t = g.transform; int i = want.Length - 1;
                while (i > 0 && t._parent != null && t._parent.go.name == want[i - 1]) { t = t._parent; i--; }
                if (i == 0 && (!anchored || t._parent == null)) return g;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => EngineHost.gos.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.gos.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool got = false;
            if (activeInHierarchy)
                foreach (var mb in comps.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.destroyed) continue;
                    MethodInfo zero = null, one = null;
                    for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (m.Name != methodName) continue;
                            var ps = m.GetParameters();
                            if (ps.Length == 0) zero ??= m;
                            else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one ??= m;
                        }
                    var pick = value != null ? one ?? zero : zero ?? one;
                    if (pick == null) continue;
                    got = true;
                    EngineHost.Invoke(mb, pick, pick.GetParameters().Length == 0 ? null : new[] { value });
                }
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public partial class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => go.GetComponentInParent(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }
}
