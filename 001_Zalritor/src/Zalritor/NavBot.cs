/*
 * A bot car's steering aid, on its child "NavBot": steers toward a target entity. desiredSteer is
 * -1..1, full lock once the target is maxSteerAngle degrees or more off the car's nose. With
 * waitForExplicitAssign the bot brain hands it the target; otherwise it follows the local player.
 */
using UnityEngine;

namespace Zalritor
{
    public class NavBot : MonoBehaviour
    {
        public bool waitForExplicitAssign;
        public float maxSteerAngle = 35f;
        [System.NonSerialized] public float desiredSteer;

        PlayerEntity target;

        public void assignTarget(PlayerEntity entity) { target = entity; }

        void Update()
        {
            if (target == null && !waitForExplicitAssign && Game.s && Game.s.hasClient) target = Game.s.client.curEntity;
            Transform car = transform.parent ? transform.parent : transform;
            if (target == null) { desiredSteer = 0f; return; }
            Vector3 local = car.InverseTransformPoint(target.tf.position);
            float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            desiredSteer = Mathf.Clamp(angle / maxSteerAngle, -1f, 1f);
        }
    }
}
