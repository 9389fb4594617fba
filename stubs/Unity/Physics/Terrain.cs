// Stand-in for UnityEngine.Terrain and TerrainData (heights and splat weights as plain arrays; drawing settings are values).
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Terrain : Behaviour
    {
        public static Terrain activeTerrain => EngineHost.All<Terrain>().FirstOrDefault(t => t.enabled && t.gameObject.activeInHierarchy);
        public static Terrain[] activeTerrains => EngineHost.All<Terrain>().Where(t => t.enabled && t.gameObject.activeInHierarchy).ToArray();
        public TerrainData terrainData { get; set; }
        public float basemapDistance { get; set; } = 1000f;
        public bool castShadows { get; set; } = true;
        public float detailObjectDensity { get; set; } = 1f;
        public float detailObjectDistance { get; set; } = 80f;
        public bool drawTreesAndFoliage { get; set; } = true;
        public float heightmapPixelError { get; set; } = 5f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeDistance { get; set; } = 5000f;
        public Terrain leftNeighbor { get; private set; }
        public Terrain topNeighbor { get; private set; }
        public Terrain rightNeighbor { get; private set; }
        public Terrain bottomNeighbor { get; private set; }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { leftNeighbor = left; topNeighbor = top; rightNeighbor = right; bottomNeighbor = bottom; }
        /// <summary>
        /// This body is empty, so it does nothing here, whereas Unity's Flush pushes pending
        /// terrain changes to the rendered terrain.
        /// </summary>
        public void Flush() { }

        // Height of the ground under the point, relative to the terrain's own position (edges clamp).
        public float SampleHeight(Vector3 worldPosition)
        {
            var d = terrainData;
            if (d == null) return 0f;
            var p = worldPosition - transform.position;
            return d.Height(d.size.x > 0 ? p.x / d.size.x : 0f, d.size.z > 0 ? p.z / d.size.z : 0f) * d.size.y;
        }
    }

    public partial class TerrainData : Object
    {
        float[,] heights;
        float[,,] alpha;
        int alphaRes = 512;
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        /// <summary>
        /// The setter allocates a square grid of exactly the given size with no rounding or
        /// clamping, whereas Unity rounds the resolution to a power of two plus one.
        /// </summary>
        public int heightmapResolution { get => heights?.GetLength(0) ?? 33; set => heights = new float[value, value]; }
        public int alphamapResolution { get => alphaRes; set { alphaRes = value; alpha = null; } }
        public int alphamapWidth => alphaRes;
        public int alphamapHeight => alphaRes;
        public int alphamapLayers => alpha?.GetLength(2) ?? 0;

        // heights[y, x] in 0..1 of size.y, as Unity.
        public void SetHeights(int xBase, int yBase, float[,] h)
        {
            if (heights == null) heightmapResolution = 33;
            for (int y = 0; y < h.GetLength(0); y++) for (int x = 0; x < h.GetLength(1); x++) heights[yBase + y, xBase + x] = h[y, x];
        }

        // Weights [y, x, layer]; the first call sets the layer count (layer 0 weighs 1 elsewhere).
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int layers = map.GetLength(2);
            // The layer count follows each map passed in, and any change reallocates and resets
            // all weights, whereas in Unity it is the terrain's layer count and a map that does
            // not match it is rejected.
            if (alpha == null || alpha.GetLength(2) != layers)
            {
                alpha = new float[alphaRes, alphaRes, layers];
                if (layers > 0) for (int i = 0; i < alphaRes; i++) for (int j = 0; j < alphaRes; j++) alpha[i, j, 0] = 1f;
            }
            for (int i = 0; i < map.GetLength(0); i++) for (int j = 0; j < map.GetLength(1); j++) for (int l = 0; l < layers; l++) alpha[y + i, x + j, l] = map[i, j, l];
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > alphaRes || y + height > alphaRes)
                throw new ArgumentException("Trying to access out-of-bounds terrain alphamap information.");
            int layers = alphamapLayers;
            var r = new float[height, width, layers];
            for (int i = 0; i < height; i++) for (int j = 0; j < width; j++) for (int l = 0; l < layers; l++) r[i, j, l] = alpha[y + i, x + j, l];
            return r;
        }

        // Bilinear height (0..1) at normalised x, z.
        internal float Height(float nx, float nz)
        {
            if (heights == null) return 0f;
            int n = heights.GetLength(0) - 1;
            float fx = Mathf.Clamp01(nx) * n, fz = Mathf.Clamp01(nz) * n;
            int x0 = Math.Min((int)fx, Math.Max(n - 1, 0)), z0 = Math.Min((int)fz, Math.Max(n - 1, 0));
            int x1 = Math.Min(x0 + 1, n), z1 = Math.Min(z0 + 1, n);
            float tx = fx - x0, tz = fz - z0;
            float a = heights[z0, x0] + (heights[z0, x1] - heights[z0, x0]) * tx, b = heights[z1, x0] + (heights[z1, x1] - heights[z1, x0]) * tx;
            return a + (b - a) * tz;
        }

        internal float MaxHeight() { float m = 0; if (heights != null) foreach (var h in heights) m = Mathf.Max(m, h); return m; }
    }
}
