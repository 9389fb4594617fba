// Stand-in for Ceto's Buoyancy (a floating sphere: Archimedes lift and water drag against a flat sea surface; no Ceto ocean exists here, so there is no water unless SeaLevel is set).
using UnityEngine;

namespace Ceto
{
    public partial class Buoyancy : MonoBehaviour
    {
        /// Height of the ocean surface, or null when the scene has no ocean (then nothing is ever in water).
        public static float? SeaLevel;
        const float WaterDensity = 1000f, Gravity = 9.81f;

        public float radius = 0.5f;
        public float dragCoefficient = 0.3f;

        public bool PartOfStructure { get; set; }
        public Vector3 TotalForces { get; private set; }
        float r;

        /// Takes the sphere's world radius from its scale.
        public void UpdateProperties()
        {
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        /// Computes the forces on the sphere at pos; returns whether any part of it is under water.
        public bool UpdateForces(Rigidbody body, Vector3 pos)
        {
            TotalForces = Vector3.zero;
            if (r <= 0f) UpdateProperties();
            if (SeaLevel == null || r <= 0f) return false;
            float depth = Mathf.Clamp(SeaLevel.Value - (pos.y - r), 0f, 2f * r);
            if (depth <= 0f) return false;
            float volume = Mathf.PI * depth * depth * (3f * r - depth) / 3f;  // submerged spherical cap
            float fraction = depth / (2f * r);
            Vector3 lift = Vector3.up * (WaterDensity * Gravity * volume);
            Vector3 drag = body ? -body.linearVelocity * (dragCoefficient * fraction * body.mass) : Vector3.zero;
            TotalForces = lift + drag;
            return true;
        }
    }
}
