/*
 * Holds a serialized array of door hinge clips for other code to read.
 */
using UnityEngine;
using UnityEngine.Audio;


public class GameAudio : MonoBehaviour {
    public AudioClip[] doorHingeClips;
}
