/*
 * Shows or hides each renderer under this object by its distance from the main camera. It checks
 * every 0.3 s but acts only after the camera moves more than increment units or a refresh is
 * forced. The cutoff is minDist plus the renderer's bounds size, scaled by a factor that grows
 * with the average frame rate. The list, inactive children included, is built at Start and rebuilt
 * whenever an entry has been destroyed.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
    class mgLOD : MonoBehaviour
    {
        private bool isEnabled = true;
        public float minDist = 35f;
        public int increment = 10;
        public float fpsInfluence = 0.3f;
        private bool physicsEnabled = true;
        [HeaderAttribute("Lower bias = More Agressive")]
        public float bias = 0.4f;

        Vector3 lastCamPos;
        Transform[] hideModels;
        Transform tf;
        Transform camTf;
        [HideInInspector]
        bool forceUpdate;

        Game g;

        void Start()
        {
            g = Game.s;
            tf = transform;
            camTf = Camera.main.transform;
            updateHideModels();
            lastCamPos = camTf.position;
            StartCoroutine(startUpdate());
        }

        IEnumerator startUpdate()
        {
            forceUpdate = true;
            while (isEnabled)
            {
                if (Vector3.Distance(lastCamPos, camTf.position) > increment || forceUpdate)
                {
                    forceUpdate = false;
                    // Example: bias 0.4, a 60 fps average and fpsInfluence 0.3 give 0.4 × (10 +
                    // 18) = 11.2, so a renderer with extents magnitude 2 hides beyond 35 + 22.4 =
                    // 57.4 units.
                    float curBias = bias * (10f + Framerate.s.fpsAvg * fpsInfluence);
                    foreach (Transform curModel in hideModels)
                    {
                        if (curModel == null)
                        {
                            // A destroyed entry triggers a rebuild of the list and a full re-check
                            // on the next pass.
                            updateHideModels();
                            forceUpdate = true;
                            break;
                        }
                        if (curModel == tf)
                            continue; // hiding its own object would stop this loop for good
                        if (Vector3.Distance(curModel.position, camTf.position) > minDist + (curModel.GetComponent<Renderer>().bounds.extents.magnitude * curBias))
                        {
                            curModel.gameObject.SetActive(false);
                        }
                        else
                        {
                            curModel.gameObject.SetActive(true);
                        }
                    }
                    lastCamPos = camTf.position;
                }

                // Camera movement of less than increment units between passes leaves visibility as
                // it was.
                yield return new WaitForSeconds(0.3f);
            }
        }

        void updateHideModels()
        {
            if (!isEnabled)
                return;

            Renderer[] rends = GetComponentsInChildren<Renderer>(true);
            hideModels = new Transform[rends.Length];
            for (int i = 0; i < rends.Length; i++)
            {
                hideModels[i] = rends[i].transform;
            }
        }
    }

}
