// Stand-in for UnityEngine.Rigidbody and its enums (plain physics: PhysicsWorld integrates it each fixed step).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public partial class Rigidbody : Component
    {
        Vector3 v, w;
        float _mass = 1f;
        internal bool sleeping;
        // Pending per step: linear force (N), acceleration, impulse, velocity change; same for torque.
        internal Vector3 fForce, fAcc, fImp, fDv, tForce, tAcc, tImp, tDv;
        internal Vector3 impactVelocity;
        internal Quaternion prevRotation;
        internal float inertiaK = 1f;

        public float mass { get => _mass; set => _mass = Mathf.Max(value, 1e-7f); }
        public float linearDamping { get; set; }
        internal float angularDamping = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// The centre of mass stays at whatever was last set, zero by default, whereas Unity
        /// computes it from the attached colliders until a script sets it.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public int solverIterations { get; set; } = 6;
        public Vector3 linearVelocity { get => v; set { v = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get => w; set { w = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        internal Vector3 worldCenterOfMass => PhysicsWorld.ToWorld(transform, centerOfMass);

        /// <summary>
        /// The transform moves at once, whereas Unity applies MovePosition during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; sleeping = false; }
        public void MoveRotation(Quaternion q) { transform.rotation = q; sleeping = false; }
        public void Sleep() { sleeping = true; v = w = Vector3.zero; }
        public void WakeUp() => sleeping = false;
        public bool IsSleeping() => sleeping;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Push(force, mode, false);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => Push(transform.rotation * force, mode, false);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Push(torque, mode, true);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Push(transform.rotation * torque, mode, true);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            Push(force, mode, false);
            Push(Vector3.Cross(position - worldCenterOfMass, force), mode, true);
        }

        // Falls off linearly to zero at radius (radius 0: full force anywhere); upwardsModifier lowers the centre.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            // The push acts only at the centre of mass and adds no torque, with the distance
            // measured to that centre, whereas Unity pushes toward the nearest point of the body's
            // collider surface.
            Vector3 c = worldCenterOfMass, d = c - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float k = explosionRadius > 0 ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = (c - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            if (dir == Vector3.zero) dir = Vector3.up;
            Push(dir * (explosionForce * k), mode, false);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => v + Vector3.Cross(w, worldPoint - worldCenterOfMass);

        void Push(Vector3 f, ForceMode mode, bool torque)
        {
            if (f == Vector3.zero) return;
            sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: if (torque) tForce += f; else fForce += f; break;
                case ForceMode.Acceleration: if (torque) tAcc += f; else fAcc += f; break;
                case ForceMode.Impulse: if (torque) tImp += f; else fImp += f; break;
                default: if (torque) tDv += f; else fDv += f; break;
            }
        }

        // One fixed step: forces, gravity, damping, constraints, then the new pose.
        internal void Integrate(float dt, Vector3 gravity)
        {
            // Rotation uses one scalar inertia, mass times inertiaK, for every axis, in place of
            // Unity's inertia tensor.
            float inertia = _mass * inertiaK;
            v += (useGravity ? gravity : Vector3.zero) * dt + (fForce / _mass + fAcc) * dt + fImp / _mass + fDv;
            w += (tForce / inertia + tAcc) * dt + tImp / inertia + tDv;
            ClearForces();
            v *= Mathf.Clamp01(1f - dt * linearDamping);
            w *= Mathf.Clamp01(1f - dt * angularDamping);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
            prevRotation = transform.rotation;
            if (v != Vector3.zero) transform.position += v * dt;
            if (w != Vector3.zero) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }

        internal void ClearForces() => fForce = fAcc = fImp = fDv = tForce = tAcc = tImp = tDv = Vector3.zero;
        internal bool Frozen(int axis) => ((int)constraints & (2 << axis)) != 0;
        internal void SetVelocityRaw(Vector3 nv, Vector3 nw) { v = nv; w = nw; }
    }
}
