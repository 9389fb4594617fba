// Stand-in for UnityEngine.Collider and the Box/Sphere/Capsule/Terrain colliders (world bounds from transform and size).
namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // The nearest Rigidbody on this object or a parent, as in Unity.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; }
                return null;
            }
        }
        // Zero bounds when the collider is disabled or its object inactive, as in Unity.
        public Bounds bounds => Live && WorldBox(out var min, out var max) ? new Bounds((min + max) * 0.5f, max - min) : new Bounds(Vector3.zero, Vector3.zero);
        internal bool Live => this && enabled && gameObject.activeInHierarchy;
        internal virtual bool WorldBox(out Vector3 min, out Vector3 max) { min = max = transform.position; return true; }

        // AABB of a local box (center, size) carried through the transform.
        internal bool LocalBox(Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            var t = transform; Vector3 s = t.lossyScale, h = size.Mul(s) * 0.5f; Quaternion r = t.rotation;
            Vector3 c = t.position + r * center.Mul(s), ax = r * new Vector3(h.x, 0, 0), ay = r * new Vector3(0, h.y, 0), az = r * new Vector3(0, 0, h.z);
            var e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            min = c - e; max = c + e; return true;
        }
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool WorldBox(out Vector3 min, out Vector3 max) => LocalBox(center, size, out min, out max);
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            var c = PhysicsWorld.ToWorld(transform, center); float r = radius * MaxScale;
            min = c - Vector3.one * r; max = c + Vector3.one * r; return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>
        /// Unity exposes direction as a public int property, but here it is an internal field, so
        /// capsules set up from outside this assembly keep the default Y axis (1); 0 picks X, 2
        /// picks Z, and any other value picks Y.
        /// </summary>
        internal int direction = 1;
        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            var axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            // The radius is scaled by the largest of all three lossyScale axes, while Unity uses
            // only the two axes across the capsule, so these bounds can be wider than Unity's
            // under non-uniform scale.
            float half = Mathf.Max(height * 0.5f - radius, 0f), r = radius * MaxScale;
            Vector3 a = PhysicsWorld.ToWorld(transform, center + axis * half), b = PhysicsWorld.ToWorld(transform, center - axis * half);
            min = PhysicsWorld.Min(a, b) - Vector3.one * r; max = PhysicsWorld.Max(a, b) + Vector3.one * r; return true;
        }
    }

    // Terrain ground: the box from the terrain's corner to its size, as high as its highest point (flat: zero height).
    public partial class TerrainCollider : Collider
    {
        TerrainData data;
        public TerrainData terrainData { get => data ?? GetComponent<Terrain>()?.terrainData; set => data = value; }
        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            var d = terrainData; min = max = transform.position;
            if (d == null) return true;
            max = min + new Vector3(d.size.x, d.MaxHeight() * d.size.y, d.size.z);
            return true;
        }
    }

    internal static class PhysicsVectorExt
    {
        internal static Vector3 Mul(this Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }
}
