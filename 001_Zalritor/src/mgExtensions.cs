/*
 * The game's shared helpers and extension methods: vector tweaks (ClampY0 drops the height, newX/newY
 * replace one coordinate), random picks, transform and hierarchy helpers, web-request readers
 * (text() is the response body, "" when there is none; hasError() is any result but success) and
 * number formatting ("1,234").
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class mgExtensions
{
    // ---------- vectors ----------
    public static Vector3 ClampY0(this Vector3 v) => new Vector3(v.x, 0f, v.z);
    public static Vector3 newX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
    public static Vector3 newY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
    public static float DistTo(this Vector3 a, Vector3 b) => Vector3.Distance(a, b);
    public static Vec3 ToVec3(this Vector3 v) => new Vec3(v.x, v.y, v.z);
    public static Vector3 ToVector3(this Vec3 v) => new Vector3(v.x, v.y, v.z);

    /// Each component of v scaled by a random amount in [-range, range]; flatY leaves the height at 0.
    public static Vector3 rnd(this Vector3 v, float range, bool flatY)
    {
        return new Vector3(v.x * Random.Range(-range, range), flatY ? 0f : v.y * Random.Range(-range, range), v.z * Random.Range(-range, range));
    }

    /// Velocity implied by the move from prevPos (recorded one physics step earlier) to where the body is now.
    public static Vector3 apparentVel(this Rigidbody rb, Vector3 prevPos) => (rb.position - prevPos) / Time.fixedDeltaTime;

    // ---------- numbers ----------
    public static string Commas(this int n) => n.ToString("N0", CultureInfo.InvariantCulture);

    /// value capped at max (GunventoryClient: "guns.Length.Max(9)" = no more than the nine number keys).
    public static int Max(this int value, int max) => value > max ? max : value;

    /// A random int in [min, max) other than exclude; min when the range holds no other value.
    public static int rndExclude(int exclude, int min, int max)
    {
        bool excludable = exclude >= min && exclude < max;
        int count = max - min - (excludable ? 1 : 0);
        if (count <= 0) return min;
        int r = min + Random.Range(0, count);
        return excludable && r >= exclude ? r + 1 : r;
    }

    public static JointSpring newDamper(JointSpring spring, float damper)
    {
        spring.damper = damper;
        return spring;
    }

    // ---------- objects and transforms ----------
    public static bool GetActive(this GameObject go) => go.activeSelf;

    public static GameObject getClosestGameObj(Vector3 pos, List<GameObject> objs)
    {
        GameObject closest = null;
        float best = float.MaxValue;
        foreach (var o in objs)
        {
            float d = (o.transform.position - pos).sqrMagnitude;
            if (d < best) { best = d; closest = o; }
        }
        return closest;
    }

    public static List<GameObject> getObjsWithinRadius(Vector3 pos, List<GameObject> objs, float radius)
    {
        var within = new List<GameObject>();
        foreach (var o in objs)
            if (Vector3.Distance(o.transform.position, pos) <= radius) within.Add(o);
        return within;
    }

    /// The direct children, in sibling order.
    public static List<GameObject> GetAllChildren(this Transform tf)
    {
        var list = new List<GameObject>();
        for (int i = 0; i < tf.childCount; i++) list.Add(tf.GetChild(i).gameObject);
        return list;
    }

    public static List<GameObject> GetAllChildren(this GameObject go) => go.transform.GetAllChildren();

    public static void DestroyChildren(this Transform tf)
    {
        foreach (var child in tf.GetAllChildren()) Object.Destroy(child);
    }

    public static void HideChildren(this Transform tf)
    {
        foreach (var child in tf.GetAllChildren()) child.SetActive(false);
    }

    /// The first T on tf or one of its ancestors, or null.
    public static T GetComponentInParents<T>(this Transform tf) where T : Component
    {
        for (var t = tf; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    public static void match(this Transform tf, Transform other)
    {
        tf.position = other.position;
        tf.rotation = other.rotation;
    }

    public static void match(this Transform tf, PosRot posRot)
    {
        tf.position = posRot.pos;
        tf.rotation = posRot.rot;
    }

    /// A new, unparented transform with tf's position, rotation and local scale.
    public static Transform Copy(this Transform tf)
    {
        Transform copy = new GameObject(tf.name + "Copy").transform;
        copy.position = tf.position;
        copy.rotation = tf.rotation;
        copy.localScale = tf.localScale;
        return copy;
    }

    /// Rotates about one of tf's own axes; angle in radians (the old Transform.RotateAroundLocal).
    public static void RotateAroundLocal(this Transform tf, Vector3 localAxis, float angle)
    {
        tf.RotateAround(tf.position, tf.TransformDirection(localAxis), angle * Mathf.Rad2Deg);
    }

    /// Turns tf a fraction of the way toward facing target.
    public static void TurnToward(this Transform tf, Vector3 target, float fraction)
    {
        Vector3 dir = target - tf.position;
        if (dir.sqrMagnitude < 1e-8f) return;
        tf.rotation = Quaternion.Slerp(tf.rotation, Quaternion.LookRotation(dir, Vector3.up), fraction);
    }

    public static void SetLayerRecursively(this GameObject go, string layerName) => setLayer(go.transform, LayerMask.NameToLayer(layerName));

    static void setLayer(Transform tf, int layer)
    {
        tf.gameObject.layer = layer;
        for (int i = 0; i < tf.childCount; i++) setLayer(tf.GetChild(i), layer);
    }

    // ---------- web requests ----------
    public static string text(this UnityWebRequest www) => www.downloadHandler != null ? www.downloadHandler.text : "";
    public static bool hasError(this UnityWebRequest www) => www.result != UnityWebRequest.Result.Success;

    // ---------- printing ----------
    /// Nested dictionaries and lists written out in full: {key: [a, b], ...}.
    public static string ToStringFull(this IDictionary dict)
    {
        var sb = new StringBuilder();
        write(sb, dict);
        return sb.ToString();
    }

    static void write(StringBuilder sb, object o)
    {
        if (o is IDictionary d)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry e in d)
            {
                if (!first) sb.Append(", ");
                first = false;
                sb.Append(e.Key).Append(": ");
                write(sb, e.Value);
            }
            sb.Append('}');
        }
        else if (o is IEnumerable list && !(o is string))
        {
            sb.Append('[');
            bool first = true;
            foreach (var item in list)
            {
                if (!first) sb.Append(", ");
                first = false;
                write(sb, item);
            }
            sb.Append(']');
        }
        else sb.Append(o);
    }
}
