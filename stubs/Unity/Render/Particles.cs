// Stand-in for UnityEngine.ParticleSystem and its modules (plain: settings and play state; no particles are simulated).
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        bool m_Playing, m_Emitting = true;
        MinMaxCurve m_StartSize = 1f, m_StartSpeed = 5f, m_Gravity = 0f, m_RateOverTime = 10f, m_RateOverDistance = 0f;

        /// <summary>
        /// Only Play and Stop change this flag, whereas a non-looping Unity system also stops
        /// playing by itself once its duration ends and its particles die.
        /// </summary>
        public bool isPlaying => m_Playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        // Pre-5.5 properties: the constants of the same settings the modules hold.
        public float emissionRate { get => m_RateOverTime.constant; set => m_RateOverTime = value; }
        public float startSize { get => m_StartSize.constant; set => m_StartSize = value; }
        public float startSpeed { get => m_StartSpeed.constant; set => m_StartSpeed = value; }
        public float gravityModifier { get => m_Gravity.constant; set => m_Gravity = value; }

        // Like Unity, Play and Stop also reach the particle systems of the children.
        public void Play() { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = true; }
        public void Stop() { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = false; }

        public partial struct MinMaxCurve
        {
            float m_Constant;
            public MinMaxCurve(float constant) { m_Constant = constant; }
            public float constant { get => m_Constant; set => m_Constant = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public partial struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get => m_System.m_Emitting; set => m_System.m_Emitting = value; }
            public MinMaxCurve rateOverDistance { get => m_System.m_RateOverDistance; set => m_System.m_RateOverDistance = value; }
            public float rateOverTimeMultiplier { get => m_System.m_RateOverTime.constant; set => m_System.m_RateOverTime = value; }
            public float rateOverDistanceMultiplier { get => m_System.m_RateOverDistance.constant; set => m_System.m_RateOverDistance = value; }
        }
    }
}
