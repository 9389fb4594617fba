/*
 * Plays a door creak whenever the hinged body collides, choosing later clips and more volume for
 * faster hinge swings; Start adds a 3D AudioSource that is reused for every hit.
 */
using UnityEngine;

namespace Zalritor
{
    [RequireComponent(typeof(HingeJoint))]
    public class DoorHingeAudio : MonoBehaviour
    {

        float minVel = 10.0f;
        float maxVel = 800f;
        HingeJoint hinge;
        int totalClips;
        AudioSource asrc;

        void Awake()
        {
            if(Game.s == null)
            {
                Destroy(this);
            }
        }

        void Start()
        {
            hinge = GetComponent<HingeJoint>();
            totalClips = Game.s.gaudio.doorHingeClips.Length;

            asrc = gameObject.AddComponent<AudioSource>();
            asrc.playOnAwake = false;
            asrc.dopplerLevel = 0f;
            asrc.spatialBlend = 1f;
            asrc.rolloffMode = AudioRolloffMode.Logarithmic;
            asrc.minDistance = 0.1f;
            asrc.maxDistance = 13f;
        }

        void OnCollisionEnter(Collision collision)
        {
            if (!asrc)
                return;

            // A sound started under 0.3 s ago is left to play, so bursts of contacts don't
            // retrigger it.
            if (asrc.isPlaying && asrc.time < 0.3f)
            {
                return;
            }
            float curVel = Mathf.Clamp(Mathf.Abs(hinge.velocity), minVel, maxVel);
            if (curVel > minVel)
            {
                float ratioCurVel = curVel / maxVel;
                // Example with 5 clips: speed 400 gives ratio 0.5, index floor(0.5 × 4) = 2 and
                // volume scale 5; only speeds of 800 or more reach the last clip.
                int clipIndex = Mathf.FloorToInt(ratioCurVel * (totalClips - 1));
                asrc.PlayOneShot(Game.s.gaudio.doorHingeClips[clipIndex], 10f * Mathf.Clamp01(ratioCurVel));
            }
        }


    }
}
