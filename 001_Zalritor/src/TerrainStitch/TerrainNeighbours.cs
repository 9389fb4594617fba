/*
 * Links every active terrain to its four grid neighbours. Each terrain gets integer grid
 * coordinates from its offset to the first active terrain, divided by that terrain's width and
 * depth. These coordinates are the keys of a dictionary that compares array contents rather than
 * references. The neighbours one cell away in each direction are then applied with SetNeighbors
 * and Flush.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainStitch
{
    /// <summary>
    /// Compares int arrays element by element, so a freshly built coordinate array finds an
    /// existing key. The hash for {1,2} is (17*23+1)*23+2 = 9018.
    /// </summary>
    public class IntArrayComparer : IEqualityComparer<int[]>
    {
        public bool Equals(int[] x, int[] y)
        {
            if (x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(int[] obj)
        {
            int hash = 17;
            for (int i = 0; i < obj.Length; i++)
            {
                hash = hash * 23 + obj[i];
            }
            return hash;
        }
    }

    public class TerrainNeighbours : MonoBehaviour
    {
        private Terrain[] _terrains;
        private Dictionary<int[], Terrain> _terrainDict;
        public Vector2 firstPosition; // Reference position.

        private void Start()
        {
            CreateNeighbours();
        }

        public void CreateNeighbours()
        {
            if (_terrainDict == null)
            {
                _terrainDict = new Dictionary<int[], Terrain>(new IntArrayComparer());
            }
            else
            {
                _terrainDict.Clear();
            }

            // Get all the active terrains.
            _terrains = Terrain.activeTerrains;
            if (_terrains.Length == 0)
            {
                return;
            }

            // Calculate the first position.
            firstPosition = new Vector2(_terrains[0].transform.position.x, _terrains[0].transform.position.z);
            // Every terrain's cell is measured in the first terrain's size. A terrain at x offset
            // 2000 with width 1000 lands in column 2.
            int width = (int)_terrains[0].terrainData.size.x;
            int depth = (int)_terrains[0].terrainData.size.z;

            // Iterate through all terrains to create a dictionary.
            foreach (Terrain terrain in _terrains)
            {
                int[] cPos = new int[2]
                {
                        Mathf.RoundToInt((terrain.transform.position.x - firstPosition.x) / width),
                        Mathf.RoundToInt((terrain.transform.position.z - firstPosition.y) / depth)
                };
                // Add throws if two terrains round to the same cell.
                _terrainDict.Add(cPos, terrain);
            }

            // Iterate over the dictionary to assign neighbors.
            foreach (KeyValuePair<int[], Terrain> kvp in _terrainDict)
            {
                int[] pos = kvp.Key;
                Terrain right, left, top, bottom;
                right = left = top = bottom = null;

                // Positive z counts as top. Cells with no terrain leave the out value null for
                // that side.
                _terrainDict.TryGetValue(new int[2] { pos[0], pos[1] + 1 }, out top);
                _terrainDict.TryGetValue(new int[2] { pos[0] - 1, pos[1] }, out left);
                _terrainDict.TryGetValue(new int[2] { pos[0] + 1, pos[1] }, out right);
                _terrainDict.TryGetValue(new int[2] { pos[0], pos[1] - 1 }, out bottom);
                kvp.Value.SetNeighbors(left, top, right, bottom);
                kvp.Value.Flush();
            }
        }
    }

}
