/*
 * Sets the skinned mesh's main texture, and its emission map when emissive textures exist, to the
 * first entry for the name "blue" in any case and to the second entry for any other name.
 */
using UnityEngine;
using Zalritor;

namespace Zalritor
{
    public class SkinnedColor : MonoBehaviour {

        public Texture[] colorTextures;
        public Texture[] emissiveTextures;

        SkinnedMeshRenderer skinRenderer;

        public void setNameColor(string colorName)
        {
            skinRenderer = GetComponent<SkinnedMeshRenderer>();
            skinRenderer.material.mainTexture = (colorName.ToLower() == "blue" ? colorTextures[0] : colorTextures[1]);
            if (emissiveTextures.Length > 0)
            {
                skinRenderer.material.SetTexture("_EmissionMap", (colorName.ToLower() == "blue" ? emissiveTextures[0] : emissiveTextures[1]));
            }
        }
    }
}
