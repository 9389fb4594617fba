/*
 * When something enters this trigger, a bot or isClient player at its root is turned to face
 * pointAt and launched toward it horizontally at up to 130 units per second.
 */
using UnityEngine;

namespace Zalritor
{
    public class WallReverse : MonoBehaviour
    {
        public Transform pointAt;

        void OnTriggerEnter(Collider col)
        {
            Vector3 pushDir = (pointAt.position - col.transform.position).normalized;
            pushDir.y = 0f;
            PlayerEntity pentity = col.transform.root.GetComponent<PlayerEntity>();
            if (pentity)
            {
                if (pentity.player.isClient || pentity.player.isBot)
                {
                    pentity.tf.LookAt(pointAt.position);
                    pentity.rb.linearVelocity = 130f * pushDir;
                }
            }
        }
    }
}
