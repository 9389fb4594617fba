/*
 * Plays a clip once on a new throwaway object and sets that object's WaitForDestroy lifeTime to
 * the clip's length.
 */
using UnityEngine;


public class Audio : MonoBehaviour {

    public static void Play(AudioClip clip, float vol = 1) {
        GameObject obj = new GameObject("AudioObj");
        AudioSource source = obj.AddComponent<AudioSource>();
        source.PlayOneShot(clip, vol);
        WaitForDestroy destroyT = obj.AddComponent<WaitForDestroy>();
        destroyT.lifeTime = clip.length;
    }
}
