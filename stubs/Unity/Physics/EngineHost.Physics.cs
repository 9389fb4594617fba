// Stand-in for Unity putting two objects in contact: the host's part of physics (Contact, AutoContacts, ResetPhysics).
using System;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // When true (default), each fixed step sends Enter/Stay/Exit for boxes that touch, as Unity's physics would.
        public static bool AutoContacts { get; set; } = true;

        // Puts two objects in contact (enter) or takes them apart (exit), as Unity would: OnTriggerEnter/Exit(Collider)
        // when either collider is a trigger, else OnCollisionEnter/Exit(Collision), to both sides and their
        // Rigidbodies' objects; OnTrigger/CollisionStay follows each fixed step until the exit. False when Unity would
        // send nothing: no Rigidbody on either side (no non-kinematic one for a collision), ignored pair, already
        // (or not) in contact, same body. Each side's collider is its first enabled non-wheel one, on it or in its children.
        public static bool Contact(GameObject a, GameObject b, bool enter = true) => Contact(ColliderOf(a), ColliderOf(b), enter);

        public static bool Contact(Collider a, Collider b, bool enter = true)
        {
            if (a == null || b == null) throw new ArgumentNullException(a == null ? nameof(a) : nameof(b));
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            bool trigger = a.isTrigger || b.isTrigger;
            if ((ra == null && rb == null) || (ra != null && ReferenceEquals(ra, rb))) return false;
            if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) return false;
            if (Physics.Ignored(a, b)) return false;
            var k = PhysicsWorld.Key(a, b);
            if (enter)
            {
                bool already = PhysicsWorld.touching.Contains(k);
                if (!PhysicsWorld.manual.Add(k) || already) return false;
            }
            else if (!PhysicsWorld.manual.Remove(k) & !PhysicsWorld.touching.Remove(k)) return false;
            PhysicsWorld.Send(k.Item1, k.Item2, enter ? "Enter" : "Exit", false);
            return true;
        }

        // Clears contacts and IgnoreCollision pairs, restores gravity and AutoContacts; EngineHost.Reset should call it.
        internal static void ResetPhysics() => PhysicsWorld.Reset();

        static Collider ColliderOf(GameObject g)
        {
            if (g == null) throw new ArgumentNullException(nameof(g));
            foreach (var c in g.GetComponents<Collider>()) if (c.enabled && !(c is WheelCollider)) return c;
            return g.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled && !(c is WheelCollider))
                ?? throw new ArgumentException("EngineHost.Contact: " + g.name + " has no enabled Collider");
        }
    }
}
