// Stand-in for UnityEngine renderers, Material, Shader, Mesh and MeshFilter (plain state: nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        // The placeholder art is a unit cube at the transform, scaled by it.
        public Bounds bounds
        {
            get
            {
                // Rotation is left out, so a turned object keeps the same box, whereas Unity's
                // bounds are the world-space box around the rotated mesh.
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                var m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                m[0] = value;
                m_Materials = m;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Like Unity: the first read through material(s) swaps each shared material for this renderer's own copy.
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Material[] own = null;
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    var m = m_Materials[i];
                    if (ReferenceEquals(m, null) || ReferenceEquals(m.m_Owner, this)) continue;
                    own ??= (Material[])m_Materials.Clone();
                    own[i] = new Material(m) { name = m.name + " (Instance)", m_Owner = this };
                }
                if (own != null) m_Materials = own;
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer { }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public float minVertexDistance { get; set; } = 0.1f;
        public Gradient colorGradient { get; set; } = new Gradient();
        public void Clear() { }
    }

    // Stand-in for UnityEngine.TextMesh (3D text; its text is kept, not drawn).
    public partial class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public partial class Gradient { }

    public partial class Shader : Object { }

    public partial class Material : Object
    {
        internal Renderer m_Owner;
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        Material m_PropsOf;

        // A shallow copy (Instantiate) shares the table until it first writes.
        Dictionary<string, object> Props
        {
            get
            {
                if (!ReferenceEquals(m_PropsOf, this)) { m_Props = new Dictionary<string, object>(m_Props); m_PropsOf = this; }
                return m_Props;
            }
        }

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            if (ReferenceEquals(shader, null)) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (ReferenceEquals(source, null)) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Color color
        {
            get => m_Props.TryGetValue("_Color", out var v) ? AsColor(v) : Color.white;
            set => Props["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => m_Props.TryGetValue("_MainTex", out var v) ? v as Texture : null;
            set => Props["_MainTex"] = value;
        }

        public void CopyPropertiesFromMaterial(Material mat) { m_Props = new Dictionary<string, object>(mat.m_Props); m_PropsOf = this; }
        public void SetColor(string name, Color value) => Props[name] = value;
        public void SetFloat(string name, float value) => Props[name] = value;
        public void SetTexture(string name, Texture value) => Props[name] = value;
        public void SetVector(string name, Vector4 value) => Props[name] = value;

        static Color AsColor(object v) => v is Vector4 q ? new Color(q.x, q.y, q.z, q.w) : v is Color c ? c : Color.white;
    }

    public partial class Mesh : Object
    {
        public Mesh() { name = ""; }
        public int subMeshCount { get; set; } = 1;
        public void Clear() { }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            if (combine == null) throw new ArgumentNullException(nameof(combine));
            // Only the submesh count changes: one submesh when merged, else one per entry, with at
            // least one. Unity also copies and transforms each mesh's vertices, which this Mesh
            // does not hold.
            subMeshCount = mergeSubMeshes ? 1 : Math.Max(1, combine.Length);
        }
    }

    public partial struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public partial class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Own;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Own = false; } }

        // Like Unity: reading mesh gives this filter its own copy of the shared mesh (a new one when there is none).
        public Mesh mesh
        {
            get
            {
                if (ReferenceEquals(m_Mesh, null)) m_Mesh = new Mesh();
                else if (!m_Own) m_Mesh = new Mesh { name = m_Mesh.name + " Instance", subMeshCount = m_Mesh.subMeshCount };
                m_Own = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Own = true; }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
}
