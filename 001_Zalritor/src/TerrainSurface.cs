/*
 * Reads the active terrain's splat weights at a world position. GetTextureMix returns one weight
 * per terrain layer for the alphamap cell under the point, and GetMainTexture picks the index of
 * the heaviest layer.
 */
using UnityEngine;

public class TerrainSurface
{
    public static float[] GetTextureMix(Vector3 worldPos)
    {
        Terrain terrain = Terrain.activeTerrain;
        TerrainData terrainData = terrain.terrainData;
        Vector3 terrainPos = terrain.transform.position;

        // World x and z map to alphamap cells: on a 1000-unit terrain with a 512-wide map, a point
        // 500 units in lands in cell 256.
        int mapX = (int) (((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
        int mapZ = (int) (((worldPos.z - terrainPos.z )/ terrainData.size.z) * terrainData.alphamapHeight);

        float[,,] splatmapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
        float[] cellMix = new float[splatmapData.GetUpperBound(2) + 1];

        for (int n=0; n<cellMix.Length; n++)
            cellMix[n] = splatmapData[0, 0, n];

        return cellMix;
    }

    public static int GetMainTexture(Vector3 worldPos)
    {
        float[] mix = GetTextureMix(worldPos);
        float maxMix = 0;
        int maxIndex = 0;

        for (int n=0; n < mix.Length; n++)
        {
            // Strict greater-than keeps the lowest index on ties, and index 0 is returned when
            // every weight is zero.
            if (mix[n] > maxMix)
            {
                maxIndex = n;
                maxMix = mix[n];
            }
        }

        return maxIndex;
    }
}
