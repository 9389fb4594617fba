/*
 * Adapts rendering cost to keep the average frame rate near targetFPS. startOptimizer, called
 * directly or through LateStartOptimizer, picks a terrain, gathers reflection probes and the
 * planar water reflection, applies forced terrain distances, records the terrain's values as upper
 * limits, and after 4 s starts slowUpdate. That loop compares Framerate.s.fpsAvg with the target.
 * Past separate thresholds for each setting, it steps quality level, terrain detail, LOD bias,
 * shadow distance, far clip, water type, reflections and probes down or up, with gaps between
 * thresholds so settings don't flip back and forth. Update offers number-key toggles for
 * debugging.
 */
using System.Collections.Generic;
using UnityEngine;
using Zalritor;
using System.Collections;
using UnityEngine.Events;
using UnityStandardAssets.Water;

namespace Zalritor
{
    public class Optimizer : MonoBehaviour
    {
        /// <summary>
        /// Set to the instance that ran Awake most recently.
        /// </summary>
        public static Optimizer s;
        public UnityEvent OnOptimizerStarted = new UnityEvent();
        public bool isEnabled = true;
        public float targetFPS = 60;

        /// <summary>
        /// Turns on the number-key toggles handled in Update.
        /// </summary>
        [SpaceAttribute(10)][SerializeField]
        bool allowRuntimeDebugging = false;
        public GameObject[] dbActiveObjs;
        public MonoBehaviour[] dbEnabledComponents;

        public GameObject simpleWater;
        public GameObject advancedWater;

        /// <summary>
        /// Shadow distance per quality level 0–5, applied on each level change and used as the
        /// ceiling when raising shadows; being NonSerialized, the inspector can't override it.
        /// </summary>
        [System.NonSerialized]
        public int[] shadowDistances = { 1, 1, 1, 1, 200, 600 };

        /// <summary>
        /// Taken from the current map's info in Awake; enables far-clip adjustment in slowUpdate.
        /// </summary>
        bool optimizeCamDist = false;

        public bool optimizeRefProbes = true;
        public bool optimizeLOD = true;
        [SerializeField] float minTreeDist = 200f;
        public float minTreeBillboardDistance = 100f;
        /// <summary>
        /// slowUpdate never lowers the quality level below this.
        /// </summary>
        public int minAcceptableQualityLevel = 2;
        public float minBaseMapDistance = 2000f;
        public float minDetailObjectDistance = 50f;
        bool castShadows = true;
        /// <summary>
        /// minCamDist is 60% of the camera's far clip at Awake; origCamDist is that starting far
        /// clip and the ceiling when raising it.
        /// </summary>
        float minCamDist; float origCamDist;
        /// <summary>
        /// Values above zero replace the terrain's own detail and tree distances at start, and so
        /// also become the limits recorded for raising them.
        /// </summary>
        public float forceTerrainDetailDist;
        public float forceTerrainTreeDist;

        [SerializeField]
        public Terrain t;
        /// <summary>
        /// Terrain used when startOptimizer receives none; if both are null, the first terrain
        /// found in the scene is used.
        /// </summary>
        public Terrain assignTerrain;
        /// <summary>
        /// Second terrain kept in step with t's heightmapPixelError and switched on and off with
        /// the planar reflection.
        /// </summary>
        public Terrain terrainReflection;

        List<Light> dirLights;
#pragma warning disable 0618
        UnityStandardAssets.Water.PlanarReflection planarReflection;
        WaterBase waterBase;
#pragma warning restore 0618

        /// <summary>
        /// Mask captured at start and restored when the frame rate recovers; 0 marks reflections as
        /// switched off.
        /// </summary>
        int origReflectionMask;
        int postProcLevel = 4;
        int maxPostProcLevel = 4;

        bool terrainWantsToCastShadows = false;
        ReflectionProbe[] refProbes;
        /// <summary>
        /// Probes are taken as on at start, so the first change can only switch them off.
        /// </summary>
        bool refProbesAreOn = true;
        /// <summary>
        /// Terrain values captured in startOptimizer; raising steps stop once these are reached.
        /// </summary>
        [SerializeField] public float maxTreeBillboardDistance;
        [SerializeField] public float maxDetailObjectDensity;
        [SerializeField] public float maxDetailObjectDistance;
        [SerializeField] public float maxTreeDist;
        int maxQualitySettingsLevel;
        Camera cam;

        bool motionBlurEnabled = false;
        bool ambientOcclusionEnabled = false;
        bool antialiasingEnabled = false;
        bool bloomEnabled = false;


        /// <summary>
        /// When the player's Shadows preference is off, every shadow adjustment sets distance 1
        /// instead.
        /// </summary>
        bool playerPrefersShadowsOn { get { return GraphicsPanel.s.GetPref("Shadows"); } }

        /// <summary>
        /// Needs Camera.main and GameData.s.curMapInfo to exist by the time this runs.
        /// </summary>
        void Awake()
        {
            s = this;
            cam = Camera.main;
            origCamDist = cam.farClipPlane;
            minCamDist = origCamDist * 0.6f;
            optimizeCamDist = GameData.s.curMapInfo.allowCamDistOptimization;
        }

        /// <summary>
        /// Waits for the end of the current frame and then calls startOptimizer; it must be run
        /// with StartCoroutine.
        /// </summary>
        public IEnumerator LateStartOptimizer(Terrain _terrain = null)
        {
            yield return new WaitForEndOfFrame();
            startOptimizer(_terrain);
        }

        public void startOptimizer(Terrain _terrain = null)
        {
            if (!isEnabled) return;

            // Highest level slowUpdate raises to, matching the last index of shadowDistances.
            maxQualitySettingsLevel = 5;

            if (_terrain != null)
            {
                t = _terrain;
            }
            else
            {
                t = assignTerrain;
            }

            if (t == null)
            {
                t = FindObjectOfType<Terrain>();
            }

            refProbes = FindObjectsOfType<ReflectionProbe>();

            GameObject waterGo = GameObject.FindGameObjectWithTag("Water");
            if (waterGo != null)
            {
                waterBase = waterGo.GetComponent<WaterBase>();
                planarReflection = FindObjectOfType<UnityStandardAssets.Water.PlanarReflection>();
                if (planarReflection)
                {
                    origReflectionMask = (int)planarReflection.reflectionMask;
                }
            }

            dirLights = new List<Light>();
            Light[] lights = FindObjectsOfType<Light>();
            foreach (Light curLight in lights)
            {
                if (curLight.type == LightType.Directional)
                {
                    dirLights.Add(curLight);
                }
            }

            if (t != null)
            {
                terrainWantsToCastShadows = t.castShadows;
                if (t.basemapDistance < minBaseMapDistance)
                    t.basemapDistance = minBaseMapDistance;

                if (forceTerrainDetailDist > 0)
                {
                    t.detailObjectDistance = forceTerrainDetailDist;
                }

                if (forceTerrainTreeDist > 0)
                {
                    t.treeDistance = forceTerrainTreeDist;
                }

                // Read after the forced overrides above, so those overrides become the ceilings.
                maxTreeBillboardDistance = t.treeBillboardDistance;
                maxDetailObjectDensity = t.detailObjectDensity;
                maxDetailObjectDistance = t.detailObjectDistance;
                maxTreeDist = t.treeDistance;
            }

            OnOptimizerStarted.Invoke();

            // slowUpdate is delayed 4 s after start.
            Invoke("startSlowUpdate", 4f);
        }

        void OnDisable()
        {

        }

        void startSlowUpdate()
        {
            StartCoroutine(slowUpdate());
        }

        IEnumerator slowUpdate()
        {
            // isEnabled is checked once per pass, so clearing it stops the loop after the current
            // wait.
            while (isEnabled)
            {
                // Positive when running faster than targetFPS, negative when slower.
                var dif = Framerate.s.fpsAvg - targetFPS;

                // The pause between passes is longest near the target: dif 0 waits 11.5 s, dif −9
                // waits 2.5 s, dif 39 waits 1.75 s.
                float wait = 1.5f + (10f / (1f + Mathf.Abs(dif)));

                var curQualitySettingsLevel = QualitySettings.GetQualityLevel();

                // The quality level moves only outside ±9 fps; within that band it stays put.
                if (dif < -9) // too slow
                {
                    if (curQualitySettingsLevel > minAcceptableQualityLevel)
                    {
                        print("curQualitySettingsLevel=" + curQualitySettingsLevel + " which is greater than minAcceptableQualityLevel: " + minAcceptableQualityLevel + "  so Decreasing");
                        QualitySettings.DecreaseLevel();
                        // Indexed by the new level, so shadows follow the table at once.
                        QualitySettings.shadowDistance = shadowDistances[QualitySettings.GetQualityLevel()];
                    }
                }
                else if (dif > 9) // too fast
                {
                    if (curQualitySettingsLevel < maxQualitySettingsLevel)
                    {
                        QualitySettings.IncreaseLevel();
                        QualitySettings.shadowDistance = shadowDistances[QualitySettings.GetQualityLevel()];
                    }
                }

                if (t != null)
                {
                    // Terrain settings react to smaller gaps than the quality level does: below −8
                    // they drop, above +2 they rise.
                    if (dif < -8) // too slow
                    {
                        if (t.treeBillboardDistance > minTreeBillboardDistance)
                            t.treeBillboardDistance -= 5f;

                        // Detail density is tuned only while the player hasn't used the graphics
                        // panel; below −12 it drops to zero.
                        if (!GraphicsPanel.s.clientHasUsedGraphicsPanel)
                        {
                            if (t.detailObjectDensity > 0.025f)
                            {
                                t.detailObjectDensity -= 0.025f;
                            }

                            if (dif < -12)
                            {
                                t.detailObjectDensity = 0;
                            }
                        }

                        // Shrinks 30% per pass while above the minimum, then goes to 0. Example
                        // with minimum 50: 100 → 70 → 49 → 0. The raising branch adds 5 and lifts
                        // anything under the minimum straight back to it.
                        if (t.detailObjectDistance > minDetailObjectDistance)
                        {
                            t.detailObjectDistance *= 0.7f;
                        }
                        else
                        {
                            t.detailObjectDistance = 0;
                        }

                        // Example with minTreeDist 200: 500 → 350 → 245 → 171.5, and the next slow
                        // pass sets it to 200.
                        if (t.treeDistance > minTreeDist)
                        {
                            t.treeDistance *= 0.7f;
                        }
                        else
                        {
                            t.treeDistance = minTreeDist;
                        }
                        // A higher pixel error gives a coarser terrain mesh; it climbs by 2 until
                        // it reaches 100.
                        if (t.heightmapPixelError < 100)
                            t.heightmapPixelError += 2;

                        if (t.basemapDistance > minBaseMapDistance)
                        {
                            t.basemapDistance *= 0.7f;
                        }


                        if (optimizeLOD)
                        {
                            if (QualitySettings.lodBias > 1f)
                                QualitySettings.lodBias -= 0.1f;
                        }


                        // Shadow distance falls by the frame-rate gap, but not below 1. Example:
                        // 200 with dif −20 becomes 180.
                        if (QualitySettings.shadowDistance > 1f)
                        {
                            float newShadow = QualitySettings.shadowDistance;
                            newShadow -= Mathf.Abs(dif);
                            if (newShadow < 1f) newShadow = 1f;
                            QualitySettings.shadowDistance = playerPrefersShadowsOn ? newShadow : 1;
                        }
                    }
                    else if (dif > 2) // too fast
                    {
                        if (t.treeBillboardDistance < maxTreeBillboardDistance)
                            t.treeBillboardDistance += 5f;

                        if (!GraphicsPanel.s.clientHasUsedGraphicsPanel)
                        {
                            if (t.detailObjectDensity < maxDetailObjectDensity)
                                t.detailObjectDensity += 0.025f;
                        }
                        if (t.treeDistance < maxTreeDist)
                            t.treeDistance += 50f;

                        if (t.detailObjectDistance < maxDetailObjectDistance)
                            t.detailObjectDistance += 5f;

                        if (t.detailObjectDistance < minDetailObjectDistance) t.detailObjectDistance = minDetailObjectDistance;

                        if (t.heightmapPixelError > 5)
                            t.heightmapPixelError -= 2;

                        // Base map distance grows by 150 while under the fog end distance, and
                        // never stays below minBaseMapDistance.
                        if (t.basemapDistance < RenderSettings.fogEndDistance)
                            t.basemapDistance += 150f;

                        if (t.basemapDistance < minBaseMapDistance)
                        {
                            t.basemapDistance = minBaseMapDistance;
                        }

                        if (optimizeLOD)
                        {
                            if (QualitySettings.lodBias < 3f)
                                QualitySettings.lodBias += 0.1f;
                        }

                        // The ceiling comes from the level read at the start of this pass; one
                        // step may overshoot it by up to |dif|.
                        if (QualitySettings.shadowDistance < shadowDistances[curQualitySettingsLevel])
                        {
                            float newShadow = QualitySettings.shadowDistance + Mathf.Abs(dif);
                            QualitySettings.shadowDistance = playerPrefersShadowsOn ? newShadow : 1;
                        }
                    }

                    if (terrainReflection)
                    {
                        terrainReflection.heightmapPixelError = t.heightmapPixelError;
                    }
                }

                // Optimize Frust Culling
                if (optimizeCamDist)
                {
                    // The far clip moves in 50-unit steps inside a band. Example with a starting
                    // far clip of 1000 (minimum 600): it falls no lower than 650, and once moved
                    // it rises no higher than 950.
                    float camDif = 50f;
                    if (dif > 5) // too fast
                    {
                        if (cam.farClipPlane < origCamDist - camDif)
                        {
                            cam.farClipPlane += camDif;
                        }
                    }
                    else if (dif < -15f) // too slow
                    {
                        if (cam.farClipPlane > (minCamDist + camDif))
                        {
                            cam.farClipPlane -= camDif;
                        }
                    }
                }

                // Advanced water.. use simple
                if (!GraphicsPanel.s.clientHasUsedGraphicsPanel && advancedWater)
                {
                    // Between −40 and −25 the current water is kept, so it doesn't switch back and
                    // forth around a single threshold.
                    if (dif > -25)
                    {
                        advancedWater.SetActive(true);
                        simpleWater.SetActive(false);
                    }
                    else if (dif < -40)
                    {
                        simpleWater.SetActive(true);
                        advancedWater.SetActive(false);
                    }

                }

                // Reflections turn off below −8 by setting the mask to 0 and come back above +15;
                // after either change the loop waits an extra interval before its usual pause.
                if (waterBase != null && planarReflection != null)
                {
                    // start terrain reflection on
                    if (dif > 15)
                    {
                        // if currently off, turn back on
                        if ((int)planarReflection.reflectionMask != origReflectionMask)
                        {
                            planarReflection.reflectionMask = (LayerMask)origReflectionMask;
                            if (terrainReflection)
                            {
                                terrainReflection.enabled = true;
                            }
                            yield return new WaitForSeconds(wait);
                        }
                    }
                    else if (dif < -8)
                    {
                        if ((int)planarReflection.reflectionMask != 0)
                        {
                            planarReflection.reflectionMask = 0;
                            if (terrainReflection)
                            {
                                terrainReflection.enabled = false;
                            }
                            yield return new WaitForSeconds(wait);
                        }
                    }
                    // end terrain reflection on
                }

                // Probes switch on above +2 and off below −10, and only while the player hasn't
                // used the graphics panel.
                if (optimizeRefProbes && !GraphicsPanel.s.clientHasUsedGraphicsPanel && refProbes.Length > 0)
                {
                    if (dif > 2)
                    {
                        if (!refProbesAreOn)
                        {
                            refProbesAreOn = true;
                            enableRefProbes(refProbesAreOn);
                        }
                    }
                    else if (dif < -10)
                    {
                        if (refProbesAreOn)
                        {
                            refProbesAreOn = false;
                            enableRefProbes(refProbesAreOn);
                        }
                    }
                }

                yield return new WaitForSeconds(wait);
            }
        }


        /// <summary>
        /// Changes both each probe's component and its GameObject.
        /// </summary>
        public void enableRefProbes(bool toggle)
        {
            foreach (ReflectionProbe curProbe in refProbes)
            {
                curProbe.enabled = toggle;
                curProbe.gameObject.SetActive(toggle);
            }
        }

        /// <summary>
        /// Without LeftShift, the number key for a 1-based index flips whether that dbActiveObjs
        /// entry is active; with LeftShift held, it flips enabled on that dbEnabledComponents
        /// entry.
        /// </summary>
        void Update()
        {
            if (allowRuntimeDebugging)
            {
                if (dbActiveObjs.Length > 0)
                {
                    if (!Input.GetKey(KeyCode.LeftShift))
                    {
                        for (int i = 1; i <= dbActiveObjs.Length; i++)
                        {
                            if (Input.GetKeyDown(i.ToString()))
                            {
                                int objIndex = i - 1;
                                if (objIndex < dbActiveObjs.Length)
                                {
                                    dbActiveObjs[objIndex].SetActive(!dbActiveObjs[objIndex].activeSelf);
                                    print("OBJECT: " + dbActiveObjs[objIndex] + " ACTIVE= " + dbActiveObjs[objIndex].activeSelf);
                                }
                            }
                        }
                    }
                }

                if (dbEnabledComponents.Length > 0)
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        for (int i = 1; i <= dbEnabledComponents.Length; i++)
                        {
                            if (Input.GetKeyDown(i.ToString()))
                            {
                                int objIndex = i - 1;
                                if (objIndex < dbEnabledComponents.Length)
                                {
                                    dbEnabledComponents[i - 1].enabled = !dbEnabledComponents[i - 1].enabled;
                                    print("COMPONENT: " + dbEnabledComponents[objIndex] + " ENABLED= " + dbEnabledComponents[objIndex].enabled);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
