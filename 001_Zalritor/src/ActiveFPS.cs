/*
 * Checks the average frame rate once, in Awake, and destroys the object when Framerate.s.fpsAvg is
 * below minFPS.
 */
using UnityEngine;

/// <summary>
/// If current FPS is less than N FPS,
///  destroy this game object
/// </summary>
public class ActiveFPS : MonoBehaviour {
    public int minFPS = 40;

    void Awake() {
        if (Framerate.s.fpsAvg < minFPS) {
            Destroy(gameObject);
        }
    }
}
