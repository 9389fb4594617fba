// Stand-in for UnityEngine.WheelCollider, WheelHit, WheelFrictionCurve, JointSpring, Joint and HingeJoint (plain wheel: a downward probe).
namespace UnityEngine
{
    public partial struct JointSpring { public float spring, damper, targetPosition; }
    public partial struct WheelFrictionCurve { public float stiffness { get; set; } }

    public partial struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    // Grounded when a ray down from the wheel centre, suspensionDistance + radius long, hits another collider (not
    // the car's own, not a trigger). Each fixed step a grounded wheel pushes its body: motorTorque / radius along the
    // steered forward at the wheel, brakeTorque / radius against the forward speed, and sideways grip
    // (sidewaysFriction.stiffness) removing its share of the sideways speed. The body rests on its wheels' bottoms.
    public partial class WheelCollider : Collider
    {
        float spin;
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get; private set; }
        public bool isGrounded => Probe(out _);

        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            var c = transform.position; min = c - Vector3.one * radius; max = c + Vector3.one * radius; return true;
        }

        internal bool Probe(out RaycastHit hit)
        {
            var rb = attachedRigidbody;
            var hits = Physics.Cast(transform.position, -transform.up, 0f, suspensionDistance + radius, -1, QueryTriggerInteraction.Ignore,
                c => c == this || (rb != null && Under(c.transform, rb.transform) && c.attachedRigidbody == rb));
            hit = hits.Count > 0 ? hits[0] : default;
            return Live && hits.Count > 0;
        }

        static bool Under(Transform t, Transform root) { for (; t != null; t = t.parent) if (t == root) return true; return false; }
        Quaternion Steered => transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        int WheelCount(Rigidbody rb) => System.Math.Max(1, rb.GetComponentsInChildren<WheelCollider>().Length);

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            if (!Probe(out var h)) return false;
            var rb = attachedRigidbody;
            float load = rb != null ? rb.mass * Physics.gravity.magnitude / WheelCount(rb) : 0f;
            Vector3 pv = rb != null ? rb.GetPointVelocity(h.point) : Vector3.zero;
            float fwd = Vector3.Dot(pv, Steered * Vector3.forward), lat = Vector3.Dot(pv, Steered * Vector3.right);
            // force here is the body's weight shared evenly among its wheels, and forwardSlip
            // comes from torques rather than from the contact, whereas Unity reports the momentary
            // suspension force and a tire slip.
            hit = new WheelHit
            {
                collider = h.collider, point = h.point, normal = h.normal, force = load,
                forwardSlip = Mathf.Clamp((motorTorque - Mathf.Sign(fwd) * (Mathf.Abs(fwd) > 0.01f ? brakeTorque : 0f)) / radius / Mathf.Max(load, 1f), -1f, 1f),
                sidewaysSlip = lat / Mathf.Max(pv.magnitude, 1f)
            };
            return true;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = Probe(out var h) ? h.point + transform.up * radius : transform.position - transform.up * suspensionDistance;
            quat = Steered * Quaternion.Euler(spin, 0f, 0f);
        }

        internal void Drive(float dt, Rigidbody rb)
        {
            if (!Probe(out _))
            {
                rpm = brakeTorque > 0 ? 0f : rpm * 0.99f;
                spin = (spin + rpm * 6f * dt) % 360f;
                return;
            }
            int n = WheelCount(rb);
            Vector3 f = Steered * Vector3.forward, side = Steered * Vector3.right, up = transform.up, pv = rb.GetPointVelocity(transform.position);
            // Pushed at the centre of mass's height: turns the body about its up axis only.
            Vector3 at = transform.position + up * Vector3.Dot(rb.worldCenterOfMass - transform.position, up);
            float fwd = Vector3.Dot(pv, f), lat = Vector3.Dot(pv, side);
            if (motorTorque != 0) rb.AddForceAtPosition(f * (motorTorque / radius), at);
            if (brakeTorque > 0 && fwd != 0)
                rb.AddForce(-f * Mathf.Sign(fwd) * Mathf.Min(brakeTorque / radius / rb.mass * dt, Mathf.Abs(fwd) / n), ForceMode.VelocityChange);
            // Sideways grip removes a share of the lateral speed each step as an impulse, scaled
            // only by stiffness clamped to 0..1, in place of Unity's slip-based friction curve.
            if (lat != 0) rb.AddForceAtPosition(-side * (lat * Mathf.Clamp01(sidewaysFriction.stiffness) * rb.mass / n), at, ForceMode.Impulse);
            rpm = fwd / (2f * Mathf.PI * radius) * 60f;
            spin = (spin + rpm * 6f * dt) % 360f;
        }
    }

    public partial class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
    }

    public partial class HingeJoint : Joint
    {
        // Angular speed about the hinge axis in degrees per second, relative to the connected body.
        public float velocity
        {
            get
            {
                var rb = GetComponent<Rigidbody>();
                if (rb == null) return 0f;
                var rel = rb.angularVelocity - (connectedBody != null ? connectedBody.angularVelocity : Vector3.zero);
                return Vector3.Dot(rel, transform.rotation * axis.normalized) * Mathf.Rad2Deg;
            }
        }
    }
}
