/*
 * Declares a Photon network behaviour that has no members of its own.
 */
using UnityEngine;
using Photon;

namespace Zalritor
{
    public class mgNetBall : Photon.PhotonMonoBehaviour
    {
    }
}
