/*
 * On start, sets this object's AudioSource to linear falloff up to the configured maximum distance
 * and asks the game to play a random sound of the given type through it.
 */
using UnityEngine;

namespace Zalritor
{
    public class RandomSound : MonoBehaviour
    {
        public SoundType type;

        void Start()
        {
            AudioSource src = GetComponent<AudioSource>();
            src.rolloffMode = AudioRolloffMode.Linear;
            src.maxDistance = GameData.s.settings.audioMaxDist;
            Game.s.playRandomSoundtype(type, src);
        }
    }

}
