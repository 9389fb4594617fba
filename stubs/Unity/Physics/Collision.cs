// Stand-in for UnityEngine.Collision and ContactPoint (what OnCollision* receives: the other side of a contact).
namespace UnityEngine
{
    public partial struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public partial class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        // The other side's Rigidbody object when it has one (game code reads PlayerEntity from it), else the collider's.
        public GameObject gameObject => transform != null ? transform.gameObject : null;
        public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : collider != null ? collider.transform : null; } }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }
}
