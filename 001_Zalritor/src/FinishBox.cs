/*
 * Toggles up to five effect objects for a finish line. Start and reset hide them, while finish and
 * activate show them and play finishSnd once.
 */
using UnityEngine;

/// <summary>
/// This was the old way of doing a finish line/box.
/// 
/// You could just trigger the box to finish any time.
/// 
/// Otherwise, start at a default state.
/// </summary>
public class FinishBox : MonoBehaviour {

    public AudioClip finishSnd;

    // v2.0
    public GameObject ps1, ps2, ps3, ps4, ps5;

    void Start() {
        reset();
    }

    public void finish() {
        activate();
    }

    public void reset() {
        // The null checks let any of the five slots stay unassigned.
        if (ps1) ps1.SetActive(false);
        if (ps2) ps2.SetActive(false);
        if (ps3) ps3.SetActive(false);
        if (ps4) ps4.SetActive(false);
        if (ps5) ps5.SetActive(false);
    }

    public void activate() {
        // When finishSnd is set, an AudioSource must be present on this object for the sound to
        // play.
        if (finishSnd != null) GetComponent<AudioSource>().PlayOneShot(finishSnd);
        if (ps1) ps1.SetActive(true);
        if (ps2) ps2.SetActive(true);
        if (ps3) ps3.SetActive(true);
        if (ps4) ps4.SetActive(true);
        if (ps5) ps5.SetActive(true);
    }
}
