/*
 * Creates a child object at the given object's position and rotation with a fully 3D AudioSource,
 * configures it, and can start it and schedule its removal.
 */
using UnityEngine;

public class RTCCreateAudioSource : MonoBehaviour
{
    public static AudioSource NewAudioSource(GameObject go, string audioName, float minDistance, float volume, AudioClip audioClip, bool loop, bool playNow, bool destroyAfterFinished)
    {
        GameObject go2 = new GameObject(audioName);
        go2.transform.position = go.transform.position;
        go2.transform.rotation = go.transform.rotation;

        // As a child the sound follows the parent and is destroyed along with it.
        go2.transform.parent = go.transform;

        go2.AddComponent<AudioSource>();
        go2.GetComponent<AudioSource>().minDistance = minDistance;
        go2.GetComponent<AudioSource>().volume = volume;
        go2.GetComponent<AudioSource>().clip = audioClip;
        go2.GetComponent<AudioSource>().loop = loop;
        // A value of 1 makes the sound fully positional, with volume falling off beyond
        // minDistance.
        go2.GetComponent<AudioSource>().spatialBlend = 1;
        if (playNow) go2.GetComponent<AudioSource>().Play();
        if (destroyAfterFinished)
        {
            if (audioClip)
            {
                // Removed once one pass of the clip has had time to finish.
                Destroy(go2, audioClip.length);
            }
            else
            {
                // With no clip there is nothing to wait for, so the object is removed right away.
                Destroy(go2);
            }
        }

        return go2.GetComponent<AudioSource>();
    }
}
