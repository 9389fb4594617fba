/*
 * Merges the meshes of all enabled child renderers into one mesh per shared material, in this
 * object's local space, and hides the source renderers. updateMesh first gathers mesh instances
 * into a table keyed by material and then builds the result. With a single material, the result
 * goes on this object's own MeshFilter and renderer. Otherwise each material gets a new child
 * named "Combined mesh". MeshCombineUtility.Combine does the mesh building itself.
 */
using UnityEngine;
using System;
using System.Collections;

/// Combines the meshes of the child objects, one mesh per material, to reduce the number of objects that need to be rendered.
[AddComponentMenu("Mesh/mgCombineChildren")]
public class mgCombineChildren : MonoBehaviour
{
    public bool generateTriangleStrips;

    public void updateMesh()
    {
        // Empties any existing mesh here first; with its mesh set to null, this object's own
        // filter, which GetComponentsInChildren also returns, fails the null-mesh check below and
        // is left out of the merge.
        if (transform.GetComponent<MeshFilter>())
        {
            transform.GetComponent<MeshFilter>().mesh.Clear();
            transform.GetComponent<MeshFilter>().mesh = null;
        }

        Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Hashtable materialToMesh = new Hashtable();

        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = (MeshFilter)filters[i];
            
            Renderer curRenderer = filters[i].GetComponent<Renderer>();
            MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
            instance.mesh = filter.sharedMesh;
            
            if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
            {
                // Maps the child's vertices from world space back into this object's local space,
                // so the combined mesh lines up when drawn under this transform.
                instance.transform = myTransform * filter.transform.localToWorldMatrix;
                
                Material[] materials = curRenderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    // Each material slot takes the submesh of the same index, clamped to the last
                    // one: a mesh with 2 submeshes and 3 materials puts slots 1 and 2 both on
                    // submesh 1.
                    instance.subMeshIndex = Math.Min(m, instance.mesh.subMeshCount - 1);

                    ArrayList objects = (ArrayList)materialToMesh[materials[m]];
                    if (objects != null)
                    {
                        objects.Add(instance);
                    }
                    else
                    {
                        objects = new ArrayList();
                        objects.Add(instance);
                        materialToMesh.Add(materials[m], objects);
                    }
                }

                // Only renderers whose meshes were gathered are hidden; disabled renderers and
                // those with no mesh are left as they are.
                curRenderer.enabled = false;

            }
        }

        foreach (DictionaryEntry de in materialToMesh)
        {
            ArrayList elements = (ArrayList)de.Value;
            MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));

            // Count is the number of distinct materials; exactly one means the result replaces
            // this object's own mesh instead of adding a child.
            if (materialToMesh.Count == 1)
            {
                if (GetComponent(typeof(MeshFilter)) == null)
                    gameObject.AddComponent(typeof(MeshFilter));

                if (!GetComponent("MeshRenderer"))
                    gameObject.AddComponent<MeshRenderer>();

                ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
                GetComponent<Renderer>().material = (Material)de.Key;
                GetComponent<Renderer>().enabled = true;
            }
            else
            {
                GameObject go = new GameObject("Combined mesh");
                go.transform.parent = transform;
                go.transform.localScale = Vector3.one;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localPosition = Vector3.zero;
                go.AddComponent(typeof(MeshFilter));
                go.AddComponent<MeshRenderer>();
                go.GetComponent<Renderer>().material = (Material)de.Key;
                ((MeshFilter)go.GetComponent(typeof(MeshFilter))).mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
            }
        }
    }
}
