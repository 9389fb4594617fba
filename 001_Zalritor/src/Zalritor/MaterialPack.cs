/*
 * Holds the avatar materials of an avatar parts prefab; MTAvatar finds a part's material by its element name.
 */
using UnityEngine;

namespace Zalritor
{
    public class MaterialPack : MonoBehaviour
    {
        public Material[] materials = new Material[0];
    }
}
