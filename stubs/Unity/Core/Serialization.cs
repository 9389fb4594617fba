// Stand-in for Unity's serializer: default values of serialized fields, Instantiate's deep copy with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        /// <summary>
        /// An array or List whose element type is itself an array or List passes this check, though
        /// Unity does not serialize such nested collections.
        /// </summary>
        internal static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
            || (t.IsValueType && t.Assembly == engine)
            || ((t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));

        // Fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        static readonly Dictionary<Type, FieldInfo[]> serCache = new();
        internal static FieldInfo[] SerializedFields(Type t)
        {
            lock (serCache) if (!serCache.TryGetValue(t, out var r)) serCache[t] = r = ScanFields(t).ToArray();
            return serCache[t];
        }
        static IEnumerable<FieldInfo> ScanFields(Type t)
        {
            for (; t != null && !bases.Contains(t) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)) yield return f;
        }

        // A new component or asset gets empty strings, arrays, lists and serializable objects where Unity's serializer would.
        internal static void InitSerialized(object o, int depth)
        {
            // Nested serializable objects are filled only down to depth 7 here, whereas Unity's
            // serializer allows nesting up to 10 levels.
            if (o == null || depth > 7 || o.GetType().Assembly == engine) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(o) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t.IsAbstract ? null : Activator.CreateInstance(t, true);
                if (v != null && !t.IsArray && !t.IsGenericType && t != typeof(string)) InitSerialized(v, depth + 1);
                f.SetValue(o, v);
            }
        }

        internal static Object Clone(Object orig, Vector3? pos, Quaternion? rot)
        {
            if (!orig) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (orig is ScriptableObject so)
            {
                var n = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, n, map); n.name = so.name + "(Clone)"; AddSO(n); return n;
            }
            var src = orig as GameObject ?? (orig as Component)?.go;
            if (src == null) { var c = orig.ShallowCopy(); c.name = orig.name + "(Clone)"; return c; }
            GameObject root;
            building++;
            try
            {
                root = CopyTree(src, null, map);
                foreach (var kv in map.ToList()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
                root.name = src.name + "(Clone)";
                if (pos.HasValue) root.transform.position = pos.Value;
                if (rot.HasValue) root.transform.rotation = rot.Value;
            }
            finally { building--; }
            RefreshTree(root);
            return map[orig];
        }
        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var n = new GameObject(src.name) { self = src.self, layer = src.layer, tag = src.tag, isStatic = src.isStatic, hideFlags = src.hideFlags };
            if (src.transform.GetType() != typeof(Transform)) ReplaceTransform(n, src.transform.GetType());
            var t = n.transform; t.lp = src.transform.lp; t.lr = src.transform.lr; t.ls = src.transform.ls;
            t._parent = parent; parent?.kids.Add(t);
            map[src] = n; map[src.transform] = t;
            foreach (var c in src.comps.Skip(1).Where(c => !c.destroyed))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(n, nc, false); map[c] = nc;
            }
            foreach (var k in src.transform.kids) CopyTree(k.go, t, map);
            return n;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (bases.Contains(t)) continue;
                bool eng = t.Assembly == engine;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (eng || SerializedFields(t).Contains(f)) f.SetValue(to, Copy(f.GetValue(from), map, eng, 0));
            }
        }
        static object Copy(object v, Dictionary<Object, Object> map, bool eng, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string or Delegate: return v;
                case UnityEventBase e: return e.CloneEvent();
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, eng, depth + 1), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is IList l && t.IsGenericType) { var nl = (IList)Activator.CreateInstance(t); foreach (var x in l) nl.Add(Copy(x, map, eng, depth + 1)); return nl; }
            if (v is IDictionary d && eng) { var nd = (IDictionary)Activator.CreateInstance(t); foreach (DictionaryEntry x in d) nd[x.Key] = Copy(x.Value, map, eng, depth + 1); return nd; }
            if (eng || depth > 7 || !Serializable(t)) return v;
            var n = Activator.CreateInstance(t, true);
            CopyFields(v, n, map);
            return n;
        }
    }
}
