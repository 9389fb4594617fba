// Stand-in for UnityEngine.AI NavMeshAgent, NavMesh and NavMeshHit (flat world: the walkable surface is the top of static colliders).
using System.Linq;

namespace UnityEngine.AI
{
    public partial struct NavMeshHit { public Vector3 position { get; set; } }

    public static partial class NavMesh
    {
        public const int AllAreas = -1;

        // The top of the static (no Rigidbody), non-trigger collider under or around the point within maxDistance;
        // with no such collider at all, the point itself. False only when ground exists but lies beyond maxDistance.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            float up = Mathf.Min(maxDistance, 10000f);
            var hits = Physics.Cast(sourcePosition + Vector3.up * up, Vector3.down, 0f, float.PositiveInfinity, -1, QueryTriggerInteraction.Ignore,
                c => c.attachedRigidbody != null);
            if (hits.Count == 0) return true;
            var best = hits.OrderBy(h => (h.point - sourcePosition).sqrMagnitude).First();
            if ((best.point - sourcePosition).magnitude > maxDistance) return false;
            hit = new NavMeshHit { position = best.point };
            return true;
        }
    }

    // Walks straight toward its destination at speed each frame, facing where it goes.
    public partial class NavMeshAgent : Behaviour
    {
        Vector3 dest;
        bool hasPath;
        public float speed { get; set; } = 3.5f;
        public Vector3 destination { get => hasPath ? dest : transform.position; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            if (!NavMesh.SamplePosition(target, out var h, float.PositiveInfinity, NavMesh.AllAreas)) return false;
            dest = h.position; hasPath = true; return true;
        }

        public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasPath = false; return true; }

        internal static void MoveAll()
        {
            foreach (var a in EngineHost.All<NavMeshAgent>())
            {
                if (!a.hasPath || !a.enabled || !a.gameObject.activeInHierarchy) continue;
                Vector3 p = a.transform.position, to = a.dest - p;
                float step = a.speed * Time.deltaTime;
                if (to.magnitude <= step) { a.transform.position = a.dest; a.hasPath = false; continue; }
                a.transform.position = p + to.normalized * step;
                var flat = new Vector3(to.x, 0, to.z);
                if (flat.sqrMagnitude > 1e-6f) a.transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
