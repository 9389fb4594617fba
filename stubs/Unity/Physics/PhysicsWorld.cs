// Stand-in for Unity's physics scene: each fixed step drives wheels, integrates bodies, rests them on the colliders
// below (bounds only: no friction, no spin) and tracks contacts to send OnTrigger*/OnCollision* Enter/Stay/Exit.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float Eps = 1e-4f, Touch = 0.01f;
        sealed class Shape { public Collider c; public Rigidbody rb; public Vector3 min, max; public bool solid; }
        internal static HashSet<(Collider, Collider)> touching = new(), manual = new();

#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Init() { EngineHost.PhysicsStep += Step; EngineHost.FrameEnd += AI.NavMeshAgent.MoveAll; }
#pragma warning restore CA2255

        internal static void Reset() { touching.Clear(); manual.Clear(); Physics.ResetState(); EngineHost.AutoContacts = true; }

        internal static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() <= b.GetInstanceID() ? (a, b) : (b, a);
        internal static Vector3 ToWorld(Transform t, Vector3 local) => t.position + t.rotation * local.Mul(t.lossyScale);
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
        internal static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) => Max(min, Min(max, p));
        internal static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Axis(int i, float s) => i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);

        // Slab test. False when the origin is inside the box (Unity does not report those colliders).
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out int axis, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; axis = 0; normal = Vector3.zero; t = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Mathf.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Mathf.Min(tmax, t2);
            }
            if (tmin > tmax || tmin < 0 || float.IsNegativeInfinity(tmin)) return false;
            t = tmin; normal = Axis(axis, Get(d, axis) > 0 ? -1f : 1f);
            return true;
        }

        internal static Vector2 FaceUV(Vector3 p, Vector3 min, Vector3 max, int axis)
        {
            int u = axis == 0 ? 2 : 0, v = axis == 1 ? 2 : 1;
            float U(int i) { float s = Get(max, i) - Get(min, i); return s > 0 ? (Get(p, i) - Get(min, i)) / s : 0f; }
            return new Vector2(U(u), U(v));
        }

        static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, float slack) =>
            amin.x < bmax.x + slack && bmin.x < amax.x + slack && amin.y < bmax.y + slack && bmin.y < amax.y + slack && amin.z < bmax.z + slack && bmin.z < amax.z + slack;

        static void Union(List<Shape> own, out Vector3 min, out Vector3 max)
        {
            min = own[0].min; max = own[0].max;
            foreach (var s in own) { min = Min(min, s.min); max = Max(max, s.max); }
        }

        // Enabled colliders on active objects, and bodies on active objects (a plain walk: queries run often).
        internal static List<Collider> LiveColliders() => Live<Collider>(c => c.enabled);
        static List<T> Live<T>(System.Func<T, bool> ok) where T : Component
        {
            var list = new List<T>(); var gos = EngineHost.gos;
            for (int i = 0; i < gos.Count; i++)
            {
                var g = gos[i];
                if (g.destroyed || !g.activeInHierarchy) continue;
                for (int j = 0; j < g.comps.Count; j++) if (g.comps[j] is T c && !c.destroyed && ok(c)) list.Add(c);
            }
            return list;
        }

        // While wheels probe inside a step, queries use the step's boxes (nothing has moved yet).
        internal static List<(Collider c, Vector3 min, Vector3 max)> boxes;

        static void Step(float dt)
        {
            var shapes = new List<Shape>();
            foreach (var c in LiveColliders())
                if (c.WorldBox(out var min, out var max)) shapes.Add(new Shape { c = c, rb = c.attachedRigidbody, min = min, max = max, solid = !c.isTrigger });
            boxes = shapes.Select(s => (s.c, s.min, s.max)).ToList();
            try
            {
                foreach (var s in shapes)
                    if (s.c is WheelCollider wc && s.rb != null && !s.rb.isKinematic && !s.rb.sleeping && s.rb.gameObject.activeInHierarchy) wc.Drive(dt, s.rb);
            }
            finally { boxes = null; }
            var owned = new Dictionary<Rigidbody, List<Shape>>(ReferenceEqualityComparer.Instance);
            // Each body's solid colliders are grouped here and later merged into one bounding box
            // (Union), so a compound body lands and is pushed out as a single box, whereas Unity
            // resolves each shape on its own.
            foreach (var s in shapes) if (s.rb != null && s.solid) { if (!owned.TryGetValue(s.rb, out var l)) owned[s.rb] = l = new List<Shape>(); l.Add(s); }
            var solids = shapes.Where(o => o.solid && !(o.c is WheelCollider) && (o.rb == null || o.rb.detectCollisions)).ToList();
            foreach (var rb in Live<Rigidbody>(r => true))
            {
                if (rb.isKinematic || rb.sleeping) { rb.ClearForces(); rb.impactVelocity = rb.linearVelocity; continue; }
                var own = owned.TryGetValue(rb, out var mine) ? mine : new List<Shape>();
                float prevBottom = 0;
                if (own.Count > 0)
                {
                    Union(own, out var min0, out var max0);
                    var e = (max0 - min0) * 0.5f;
                    rb.inertiaK = Mathf.Max((e.x * e.x + e.y * e.y + e.z * e.z) / 3f, 0.01f);
                    prevBottom = min0.y;
                }
                rb.Integrate(dt, Physics.gravity);
                rb.impactVelocity = rb.linearVelocity;
                if (own.Count == 0 || !rb.detectCollisions) continue;
                foreach (var s in own) s.c.WorldBox(out s.min, out s.max);
                Rest(rb, own, solids, prevBottom, dt);
            }
            UpdateContacts(shapes);
        }

        static bool Blocks(Rigidbody rb, List<Shape> own, Shape o) =>
            !ReferenceEquals(o.rb, rb) && (Physics.ignored.Count == 0 || !own.Any(s => !(s.c is WheelCollider) && Physics.Ignored(s.c, o.c)));

        // Lands the body on the highest top its bottom passed this step, then pushes it out of any box it still
        // overlaps along the axis of least overlap; the velocity into the surface is removed. A resting body keeps
        // its pitch and roll (only yaw turns it).
        static void Rest(Rigidbody rb, List<Shape> own, List<Shape> shapes, float prevBottom, float dt)
        {
            Union(own, out var min, out var max);
            Vector3 v = rb.linearVelocity, w = rb.angularVelocity, move = Vector3.zero;
            bool rest = false;
            var others = shapes.Where(o => Blocks(rb, own, o)).ToList();
            float land = float.NegativeInfinity;
            foreach (var o in others)
                if (min.x < o.max.x && o.min.x < max.x && min.z < o.max.z && o.min.z < max.z && prevBottom >= o.max.y - Touch && min.y < o.max.y)
                    land = Mathf.Max(land, o.max.y);
            if (!float.IsNegativeInfinity(land) && !rb.Frozen(1))
            {
                var d = new Vector3(0, land - min.y, 0); move += d; min += d; max += d; rest = true; v.y = Mathf.Max(v.y, 0);
            }
            foreach (var o in others)
            {
                if (!Overlap(min, max, o.min, o.max, -Eps)) continue;
                int best = -1; float pen = float.MaxValue, dir = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (rb.Frozen(i)) continue;
                    float down = Get(max, i) - Get(o.min, i), up = Get(o.max, i) - Get(min, i);
                    if (Mathf.Min(down, up) < pen) { pen = Mathf.Min(down, up); best = i; dir = up < down ? 1f : -1f; }
                }
                if (best < 0) continue;
                var d = Axis(best, pen * dir); move += d; min += d; max += d;
                if (Get(v, best) * dir < 0) v -= Axis(best, Get(v, best));
                if (best == 1 && dir > 0) rest = true;
            }
            if (move != Vector3.zero) { rb.transform.position += move; foreach (var s in own) { s.min += move; s.max += move; } }
            if (rest)
            {
                if (w.x != 0 || w.z != 0) rb.transform.rotation = Quaternion.AngleAxis(w.y * dt * Mathf.Rad2Deg, Vector3.up) * rb.prevRotation;
                w = new Vector3(0, w.y, 0);
            }
            rb.SetVelocityRaw(v, w);
        }

        // Pairs whose boxes touch, with a Rigidbody on at least one side (a non-kinematic one for collisions).
        static void UpdateContacts(List<Shape> shapes)
        {
            var now = new HashSet<(Collider, Collider)>(); var quiet = new HashSet<(Collider, Collider)>(); var was = touching;
            if (EngineHost.AutoContacts)
            {
                var live = shapes.Where(s => !(s.c is WheelCollider) && (s.rb == null || s.rb.detectCollisions)).ToList();
                foreach (var a in live)
                {
                    if (a.rb == null) continue;
                    foreach (var b in live)
                    {
                        if (b == a || ReferenceEquals(b.rb, a.rb) || (b.rb != null && b.c.GetInstanceID() < a.c.GetInstanceID())) continue;
                        // A pair counts as touching when their world boxes come within Touch of
                        // each other, not when the shapes meet as in Unity, so spheres, capsules
                        // and rotated boxes can enter contact before their surfaces touch.
                        if (!Overlap(a.min, a.max, b.min, b.max, Touch)) continue;
                        if (a.solid && b.solid && a.rb.isKinematic && (b.rb == null || b.rb.isKinematic)) continue;
                        if (Physics.Ignored(a.c, b.c)) continue;
                        var k = Key(a.c, b.c);
                        // Sleeping bodies make no new contacts; a contact they already had stays, silent.
                        if (a.rb.sleeping && (b.rb == null || b.rb.sleeping)) { if (was.Contains(k)) { now.Add(k); quiet.Add(k); } continue; }
                        now.Add(k);
                    }
                }
            }
            touching = now;
            foreach (var k in now.ToList()) if (!manual.Contains(k) && !quiet.Contains(k)) Send(k.Item1, k.Item2, was.Contains(k) ? "Stay" : "Enter", true);
            foreach (var k in was.ToList()) if (!now.Contains(k) && !manual.Contains(k) && k.Item1.Live && k.Item2.Live) Send(k.Item1, k.Item2, "Exit", true);
            manual.RemoveWhere(k => !k.Item1 || !k.Item2);
            foreach (var k in manual.ToList()) if (k.Item1.Live && k.Item2.Live) Send(k.Item1, k.Item2, "Stay", false);
        }

        // Sends the phase to both sides as Unity does: to each collider's object and its Rigidbody's object. A
        // collision wakes both bodies.
        internal static void Send(Collider a, Collider b, string phase, bool impact)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            if (!trigger && phase == "Enter") { a.attachedRigidbody?.WakeUp(); b.attachedRigidbody?.WakeUp(); }
            SendTo(a, b, phase, trigger, impact);
            SendTo(b, a, phase, trigger, impact);
        }

        static void SendTo(Collider self, Collider other, string phase, bool trigger, bool impact)
        {
            if (!self || !other) return;
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? other : MakeCollision(self, other, impact);
            var g = self.gameObject;
            g.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != g) rb.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
        }

        // The other side as seen from self: contact between the two boxes, normal from the other toward self.
        static Collision MakeCollision(Collider self, Collider other, bool impact)
        {
            Vector3 Vel(Rigidbody r) => r == null ? Vector3.zero : impact ? r.impactVelocity : r.linearVelocity;
            self.WorldBox(out var amin, out var amax); other.WorldBox(out var bmin, out var bmax);
            // Builds one contact at the middle of the two boxes' overlap, with its normal along
            // the axis of least overlap, while Unity reports points on the real shapes and often
            // several of them.
            Vector3 p = Vector3.zero, n = Vector3.up; float least = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float lo = Mathf.Max(Get(amin, i), Get(bmin, i)), hi = Mathf.Min(Get(amax, i), Get(bmax, i));
                p += Axis(i, (lo + hi) * 0.5f);
                float pen = hi - lo;
                if (pen < least) { least = pen; n = Axis(i, Get(amin + amax, i) >= Get(bmin + bmax, i) ? 1f : -1f); }
            }
            return new Collision
            {
                collider = other,
                relativeVelocity = Vel(other.attachedRigidbody) - Vel(self.attachedRigidbody),
                contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other } }
            };
        }
    }
}
