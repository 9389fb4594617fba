/*
 * Flashes a see-through surface (a base's force field): setAlpha shows it at the given opacity at
 * once, and it then fades back to the opacity its material started with.
 */
using UnityEngine;

namespace Zalritor
{
    public class FadeShader : MonoBehaviour
    {
        public float fadeBackPerSecond = 1f;

        Renderer rend;
        float baseAlpha, curAlpha;

        void Awake()
        {
            rend = GetComponent<Renderer>();
            baseAlpha = curAlpha = rend ? rend.material.color.a : 0f;
        }

        public void setAlpha(float alpha)
        {
            curAlpha = alpha;
            apply();
        }

        void Update()
        {
            if (curAlpha == baseAlpha) return;
            curAlpha = Mathf.MoveTowards(curAlpha, baseAlpha, fadeBackPerSecond * Time.deltaTime);
            apply();
        }

        void apply()
        {
            if (!rend) return;
            Color c = rend.material.color;
            c.a = curAlpha;
            rend.material.color = c;
        }
    }
}
