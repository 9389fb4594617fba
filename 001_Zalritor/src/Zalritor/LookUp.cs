/*
 * On Awake, aims this object's forward axis upward: away from the planet's centre when the game
 * has a planet, otherwise along world up.
 */
using UnityEngine;

namespace Zalritor
{
    public class LookUp : MonoBehaviour
    {
        void Awake()
        {
            if (Game.s.hasPlanet)
            {
                transform.LookAt(transform.position + Game.s.planet.getUpDir(transform.position));
            }
            else
            {
                transform.LookAt(transform.position + Vector3.up);
            }
        }
    }
}
