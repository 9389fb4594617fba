/*
 * At startup, turns off collisions on this object's Rigidbody when it lies more than 150 ×
 * Game.qualityLevel units from the main camera.
 */
using UnityEngine;

namespace Zalritor
{
    public class CullRB : MonoBehaviour
    {
        void Start()
        {
            if(Vector3.Distance(transform.position, Camera.main.transform.position) > 150f * Game.qualityLevel)
            {
                GetComponent<Rigidbody>().detectCollisions = false;
            }
        }
    }
}
