// Stand-in for UnityEngine.Physics queries, Ray, RaycastHit and QueryTriggerInteraction (tests colliders' world bounds).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }
        public Vector3 GetPoint(float distance) => o + d * distance;
        public override string ToString() => "Origin: " + o + ", Dir: " + d;
    }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : collider != null ? collider.transform : null; } }
    }

    public static partial class Physics
    {
        const int DefaultLayers = ~4, AllLayers = -1;
        const float Inf = float.PositiveInfinity;
        static readonly Vector3 DefaultGravity = new Vector3(0, -9.81f, 0);
        public static Vector3 gravity { get; set; } = DefaultGravity;
        internal static readonly HashSet<(Collider, Collider)> ignored = new();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            var k = PhysicsWorld.Key(collider1, collider2);
            if (ignore) ignored.Add(k); else ignored.Remove(k);
        }
        internal static bool Ignored(Collider a, Collider b) => ignored.Count > 0 && ignored.Contains(PhysicsWorld.Key(a, b));
        internal static void ResetState() { gravity = DefaultGravity; ignored.Clear(); }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, null), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, null).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<Collider>();
            foreach (var (c, min, max) in Candidates(layerMask, queryTriggerInteraction, null))
            {
                // The sphere is tested against the collider's world box, not its real shape as in
                // Unity, so a point near a corner of the box around a sphere, capsule or rotated
                // box counts as overlapping even where Unity may report no overlap.
                if ((PhysicsWorld.Clamp(position, min, max) - position).sqrMagnitude <= radius * radius) list.Add(c);
            }
            return list.ToArray();
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }

        static IEnumerable<(Collider c, Vector3 min, Vector3 max)> Candidates(int layerMask, QueryTriggerInteraction q, System.Func<Collider, bool> skip)
        {
            foreach (var b in PhysicsWorld.boxes ?? PhysicsWorld.LiveColliders().Select(c => { c.WorldBox(out var min, out var max); return (c, min, max); }))
            {
                var c = b.c;
                if (c is WheelCollider || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal acts as Collide here because there is no queriesHitTriggers setting to
                // consult, whereas Unity resolves UseGlobal through Physics.queriesHitTriggers.
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                if (skip != null && skip(c)) continue;
                yield return b;
            }
        }

        // Ray (radius 0) or sphere sweep against each collider's world box; hits sorted by distance. Colliders holding
        // the origin are not hit, as in Unity.
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, System.Func<Collider, bool> skip)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits;
            var pad = Vector3.one * radius;
            foreach (var (c, min, max) in Candidates(layerMask, q, skip))
            {
                // Each sweep hits the world box grown by the radius on every axis, not the
                // collider's shape, so a sphere's round edge is treated as square; hits can come
                // earlier and at other points than in Unity, and normals always lie along a box
                // face axis.
                if (!PhysicsWorld.RayBox(origin, d, min - pad, max + pad, out float t, out int axis, out Vector3 n) || t > maxDistance) continue;
                Vector3 at = origin + d * t, p = radius > 0 ? PhysicsWorld.Clamp(at, min, max) : at;
                // textureCoord is filled from the hit face for every collider type, while Unity
                // gives it only for MeshCollider hits and zero otherwise.
                hits.Add(new RaycastHit { point = p, normal = n, distance = t, collider = c, textureCoord = PhysicsWorld.FaceUV(p, min, max, axis) });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }
}
