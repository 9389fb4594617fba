/*
 * A wheel's skid effects, driven by skidmarks when the wheel slips: tyre smoke (a particle system,
 * playing while skidding), the skid sound from this object's AudioSource, and the skid trail flag.
 */
using UnityEngine;

namespace Zalritor
{
    public class WheelEffects : MonoBehaviour
    {
        public ParticleSystem skidSmoke;
        bool skidding;
        AudioSource audioSrc;

        void Awake() { audioSrc = GetComponent<AudioSource>(); }

        public void EmitTyreSmoke()
        {
            if (skidSmoke && !skidding) skidSmoke.Play();
            skidding = true;
        }

        public void EndSkidTrail()
        {
            if (skidSmoke && skidding) skidSmoke.Stop();
            skidding = false;
        }

        public void PlayAudio()
        {
            if (audioSrc && !audioSrc.isPlaying) audioSrc.Play();
        }

        public void StopAudio()
        {
            if (audioSrc) audioSrc.Stop();
        }
    }
}
