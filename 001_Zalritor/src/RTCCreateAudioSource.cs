/*
 * Creates a child object at the given object's position and rotation with a fully 3D AudioSource,
 * configures it, and can start it and schedule its removal.
 */
using UnityEngine;

public class RTCCreateAudioSource : MonoBehaviour
{
    public static AudioSource NewAudioSource(GameObject go, string audioName, float minDistance, float volume, AudioClip audioClip, bool loop, bool playNow, bool destroyAfterFinished)
    {
        GameObject audioObj = new GameObject(audioName);
        audioObj.transform.position = go.transform.position;
        audioObj.transform.rotation = go.transform.rotation;

        // As a child the sound follows the parent and is destroyed along with it.
        audioObj.transform.parent = go.transform;

        audioObj.AddComponent<AudioSource>();
        audioObj.GetComponent<AudioSource>().minDistance = minDistance;
        audioObj.GetComponent<AudioSource>().volume = volume;
        audioObj.GetComponent<AudioSource>().clip = audioClip;
        audioObj.GetComponent<AudioSource>().loop = loop;
        // A value of 1 makes the sound fully positional, with volume falling off beyond
        // minDistance.
        audioObj.GetComponent<AudioSource>().spatialBlend = 1;
        if (playNow) audioObj.GetComponent<AudioSource>().Play();
        if (destroyAfterFinished)
        {
            if (audioClip)
            {
                // Removed once one pass of the clip has had time to finish.
                Destroy(audioObj, audioClip.length);
            }
            else
            {
                // With no clip there is nothing to wait for, so the object is removed right away.
                Destroy(audioObj);
            }
        }

        return audioObj.GetComponent<AudioSource>();
    }
}
