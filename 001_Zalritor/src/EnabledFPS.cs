/*
 * Once per second, switches groups of objects and components on or off by comparing
 * Framerate.s.fpsAvg with each group's minFPS. EnabledFPS turns the object's distance to the main
 * camera into a factor that shifts those thresholds. It then passes that factor to every
 * EnableGroup.
 */
using System;
using UnityEngine;

[Serializable]
public class EnableGroup {
    [SerializeField] private int minFPS;
    [SerializeField] GameObject[] objs;
    [SerializeField] MonoBehaviour[] components;

    // we want to help prevent a flickering on/off if 
    // the framerate is floating around the border, so
    // add a small buffer room for turning things back on
    public void slowUpdate(float camDistFactor) {
        // With minFPS 40 and a factor of 2, the group turns off below 38 and back on above 42, and
        // it is left unchanged in between. Once the factor passes 4 the thresholds cross. At a
        // factor of 6, 40 fps disables the group, so distant groups turn off at higher frame
        // rates.
        if (Framerate.s.fpsAvg < minFPS + camDistFactor - 4f) enableObjs(false);
        else if (Framerate.s.fpsAvg > minFPS - camDistFactor + 4f) enableObjs(true);
    }

    void enableObjs(bool b) {
        foreach (GameObject go in objs) go.SetActive(b);
        foreach (MonoBehaviour mb in components) mb.enabled = b;
    }
}

/// <summary>
/// Individual EnableGroups selectively enable individual objects based on the framerate
/// and the distance of the current object to the camera.
/// 
/// This script lets you create an increasing performance gradient at a distance to 
/// further objects
/// </summary>
public class EnabledFPS : MonoBehaviour {
    [SerializeField] EnableGroup[] enableGroups;
    [SerializeField] float camDistRatio;
    Transform camTF;

    void Start() {
        // The camera is captured once, so a later change of main camera is not seen.
        camTF = Camera.main.transform;
        InvokeRepeating("slowUpdate", 0.1f, 1f);
    }

    void slowUpdate() {
        // Taking the square root damps growth with distance: 100 units with a ratio of 0.5 gives a
        // factor of 5.
        var camDistFactor = Mathf.Sqrt(Vector3.Distance(transform.position, camTF.position)) * camDistRatio;
        foreach (var e in enableGroups) e.slowUpdate(camDistFactor);
    }
}
