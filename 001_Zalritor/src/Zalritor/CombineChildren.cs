/*
 * Merges the meshes of an object and its children that share the object's own material into one
 * mesh on the object. The parent's transform is reset to identity for the merge and restored
 * afterwards. Matched sources other than the parent are destroyed or deactivated.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{

	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class CombineChildren : MonoBehaviour {
		void Start () {
			combine (gameObject);
		}

		public static void combine(GameObject obj, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false, bool destroyOriginal = false) {
			Transform parent = obj.transform;
			if (parent.childCount == 0) { return; }

			// Resetting position, rotation and scale first makes each child's localToWorldMatrix
			// equal its placement relative to the parent. The merged mesh then sits correctly once
			// the parent's transform is restored.
			Vector3 origPos = parent.position;
			Quaternion origRot = parent.rotation;
			Vector3 origScale = parent.localScale;
			parent.position = Vector3.zero;
			parent.rotation = Quaternion.identity;
			parent.localScale = Vector3.one;
		
			Material combiningMat = obj.GetComponent<Renderer>().sharedMaterial;
			if (combiningMat == null) { Debug.LogError ("OOPS! Missing material on CombineChildren parent: " + parent); }


			List<MeshFilter> combineMeshFilters = new List<MeshFilter> ();
			// The search includes the parent's own MeshFilter, so when its material matches, its
			// existing mesh is merged too.
			foreach (MeshFilter mesh in obj.GetComponentsInChildren<MeshFilter>()) {
				if (mesh.GetComponent<Renderer> ().sharedMaterial == combiningMat) {
					combineMeshFilters.Add (mesh);
				}
			}

			if (combineMeshFilters.Count == 0) { Debug.LogError ("OOPS! No materials matching: " + combiningMat + " on " + parent); return; }

			
			CombineInstance[] combine = new CombineInstance[combineMeshFilters.Count];
			for (int i = 0; i < combineMeshFilters.Count; i++) {
				combine [i].mesh = combineMeshFilters [i].sharedMesh;
				combine [i].transform = combineMeshFilters [i].transform.localToWorldMatrix;
				// The parent itself is never destroyed; it is deactivated here and reactivated at
				// the end.
				if (destroyOriginal && combineMeshFilters[i].gameObject != obj) { Destroy (combineMeshFilters[i].gameObject); }
				else { combineMeshFilters[i].gameObject.SetActive (false); }
			}

			// The merge is written into a new Mesh, which replaces the parent's previous mesh.
			parent.GetComponent<MeshFilter>().mesh = new Mesh();
		    parent.GetComponent<MeshFilter>().mesh.CombineMeshes(combine, mergeSubMeshes, useMatrices, hasLightmapData);


			parent.position = origPos;
			parent.rotation = origRot;
			parent.localScale = origScale;

			obj.SetActive (true);
		}
	}

}
