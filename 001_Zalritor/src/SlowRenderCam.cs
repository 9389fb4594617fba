/*
 * Limits a camera to about FPS renders per second. A coroutine enables the camera on each tick,
 * and switches it off at the end of that frame, after it draws.
 */
using UnityEngine;
using System.Collections;


public class SlowRenderCam : MonoBehaviour {
    [Tooltip("Render Freq")]
    public float FPS = 10f;
    [Tooltip("OPTIONAL: if no Camera attached")]
    public Camera renderCam;

    void Awake() {
        // Falls back to a Camera on the same object when none is assigned.
        if (renderCam == null) renderCam = GetComponent<Camera>();
    }

    void OnEnable() {
        StartCoroutine(renderLoop());
    }

    void OnDisable() {
        StopAllCoroutines();
    }

    IEnumerator renderLoop() {
        while (enabled) {
            render();
            // OnPostRender arrives only when renderCam is on this object, so the frame's end switches it off too.
            yield return new WaitForEndOfFrame();
            renderCam.enabled = false;
            // The wait is 1/FPS seconds, so the default of 10 gives 0.1 s between renders.
            yield return new WaitForSeconds(1f / FPS);
        }
    }

    void render() {
        renderCam.enabled = true;
    }

    void OnPostRender() {
        renderCam.enabled = false;
    }
}
