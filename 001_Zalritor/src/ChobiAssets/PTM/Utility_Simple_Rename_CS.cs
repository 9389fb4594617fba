/*
 * Renames every active object under this one to the base name plus its position in the child-order
 * traversal, run from the component's context menu in the editor.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
    public class Utility_Simple_Rename_CS : MonoBehaviour
    {
        //==========+==========+==========+==========+==========+==========+==========+==========+

        [SerializeField]
        string Base_Name = "Tank";

        //==========+==========+==========+==========+==========+==========+==========+==========+

        [ContextMenu("Rename")]
        void Rename()
        {
            // The list is depth-first and starts with this object itself, so numbering of
            // descendants begins at 1, and grandchildren are numbered in the same run; a root with
            // three children gives "Tank (1)" to "Tank (3)".
            Transform[] parts = GetComponentsInChildren<Transform>();
            for (int i = 0; i < parts.Length; i++)
            {
                // The root keeps its own name.
                if (parts[i] != transform)
                {
                    parts[i].name = Base_Name + " (" + i + ")";
                }
            }
        }
    }
}
