// Stand-in for Standard Assets' MeshCombineUtility (merges the instances into one single-submesh mesh through Mesh.CombineMeshes; the stub Mesh holds no vertex data, so strips change nothing).
using System.Linq;
using UnityEngine;

public partial class MeshCombineUtility
{
    public partial struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        var parts = combines.Where(c => c.mesh).Select(c => new CombineInstance { mesh = c.mesh, subMeshIndex = c.subMeshIndex, transform = c.transform }).ToArray();
        var mesh = new Mesh { name = "Combined Mesh" };
        mesh.CombineMeshes(parts, true, true, false);
        return mesh;
    }
}
