// Stand-in for UnityEngine Camera, Light, LensFlare, ReflectionProbe, QualitySettings and RenderSettings (plain state; the camera projects points and rays).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public partial class Camera : Behaviour
    {
        bool m_CustomProjection;
        Matrix4x4 m_Projection;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in EngineHost.All<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        float TanHalfFov => (float)System.Math.Tan(fieldOfView * 0.5f * System.Math.PI / 180.0);

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection) return m_Projection;
                float f = 1f / TanHalfFov, n = nearClipPlane, r = farClipPlane;
                return new Matrix4x4 { m00 = f / Aspect, m11 = f, m22 = -(r + n) / (r - n), m23 = -2f * r * n / (r - n), m32 = -1f };
            }
            set { m_Projection = value; m_CustomProjection = true; }
        }

        public void ResetProjectionMatrix() => m_CustomProjection = false;
        public void ResetWorldToCameraMatrix() { }

        // Perspective projection from the camera's transform onto the screen (x, y in pixels, z = depth in world units).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The field of view and screen size always give the result, unlike Unity, which uses a
            // projection matrix set through projectionMatrix and the camera's viewport rect.
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalfFov, z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float nx = p.x / (z * t * Aspect), ny = p.y / (z * t);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, p.z);
        }

        // The ray from the near plane through a screen pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            // As in WorldToScreenPoint, a projection matrix set by hand and the viewport rect play
            // no part here, though Unity's ray follows both.
            float t = TanHalfFov;
            float nx = Screen.width > 0 ? pos.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height > 0 ? pos.y / Screen.height * 2f - 1f : 0f;
            var local = new Vector3(nx * t * Aspect, ny * t, 1f);
            var dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public partial class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public partial class ReflectionProbe : Behaviour
    {
        static int s_RenderId;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public int RenderProbe() => ++s_RenderId;
    }

    // Unity's six default quality levels, each with its own shadow distance, LOD bias and vSync.
    public static partial class QualitySettings
    {
        static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static readonly float[] s_Shadow = { 15f, 20f, 20f, 40f, 70f, 150f };
        static readonly float[] s_Lod = { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f };
        static readonly int[] s_VSync = { 0, 0, 1, 1, 1, 1 };
        static int s_Level;

        public static string[] names => (string[])s_Names.Clone();
        public static float shadowDistance { get; set; }
        public static float lodBias { get; set; }
        public static int vSyncCount { get; set; }

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index)
        {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
            shadowDistance = s_Shadow[s_Level];
            lodBias = s_Lod[s_Level];
            vSyncCount = s_VSync[s_Level];
        }

        public static void IncreaseLevel() => SetQualityLevel(GetQualityLevel() + 1);
        public static void DecreaseLevel() => SetQualityLevel(GetQualityLevel() - 1);

        static QualitySettings() => SetQualityLevel(s_Names.Length - 1);
    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}
