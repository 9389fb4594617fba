// Stand-in for UnityEngine Animation, AnimationClip, AnimationCurve and Keyframe (curves evaluate for real; clips play for their length, nothing moves).
using System;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        // Unity computes the length from the curves; the stand-in's host sets it.
        public float length { get; set; }
    }

    public partial class Animation : Behaviour
    {
        AnimationClip m_Current;
        float m_Start;

        public AnimationClip clip { get; set; }

        public bool isPlaying => !ReferenceEquals(m_Current, null) && enabled && gameObject.activeInHierarchy && Time.time - m_Start < m_Current.length;

        public bool Play() => Begin(clip);

        // Plays the state of that name: the default clip when its name matches.
        public bool Play(string animation)
        {
            if (!ReferenceEquals(clip, null) && clip.name == animation) return Begin(clip);
            Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
            return false;
        }

        bool Begin(AnimationClip c)
        {
            if (ReferenceEquals(c, null) || !enabled || !gameObject.activeInHierarchy) return false;
            m_Current = c;
            m_Start = Time.time;
            return true;
        }
    }

    public partial struct Keyframe
    {
        float m_Time, m_Value, m_In, m_Out;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_In = inTangent; m_Out = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_In; set => m_In = value; }
        public float outTangent { get => m_Out; set => m_Out = value; }
    }

    [Serializable]   // a serialized curve field is never null
    public partial class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set => m_Keys = new AnimationCurve(value).m_Keys; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        // Clamped outside the keys; cubic Hermite between two keys with their out/in tangents (a step when one is infinite).
        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
