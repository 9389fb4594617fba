/*
 * Lets the local soldier climb while its body collider is inside this trigger. Entering and
 * leaving flip a flag that is mirrored onto the soldier. Each frame on the ladder, Update records
 * the soldier's height above the pivot, passes its velocity through ClampY0 and moves it
 * vertically by camera pitch times forward input. The Base and Top child trigger events only print
 * messages.
 */
using UnityEngine;

namespace Zalritor
{
    public class Ladder : MonoBehaviour
    {
        public Transform pivotTF;
        public float climbSpeed = 5f;
        Camera cam;

        bool _onLadder;

        bool onLadder
        {
            get => _onLadder;
            // Keeps the soldier's own onLadder in step with this ladder's flag.
            set
            {
                _onLadder = value;
                Game.s.client.soldier.onLadder = value;
            }
        }

        void Start()
        {
            cam = Camera.main;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!isClientBody(other)) return;
            onLadder = true;
        }

        private void OnTriggerExit(Collider other)
        {
            // Reading the local flag means leaving a ladder the soldier never entered does not
            // clear the soldier's state.
            if (!onLadder) return;
            if (!isClientBody(other)) return;
            onLadder = false;
        }

        public void triggerEventEnter(TriggerEvent e)
        {

            if (!isClientBody(e.otherCol)) return;
            if (e.name == "Base")
            {
                print("Reached Base");
            }
            else if (e.name == "Top")
            {
                print("Reached Top");
            }
        }

        public void triggerEventExit(TriggerEvent e)
        {
            if (!isClientBody(e.otherCol)) return;
            if (e.name == "Base")
            {
                print("Exit Base");
            }
            else if (e.name == "Top")
            {
                print("Exit Top");
            }
        }

        /// <summary>
        /// hasClient is checked first, so Game.s.client is not dereferenced when no local client
        /// exists.
        /// </summary>
        bool isClientBody(Collider col) { return Game.s.hasClient && col == Game.s.client.soldier.controller.bodyCol; }

        void Update()
        {
            if (onLadder)
            {
                var soldier = Game.s.client.soldier;
                soldier.onLadderHeight = soldier.tf.position.y - pivotTF.position.y;

                soldier.rb.linearVelocity = soldier.rb.linearVelocity.ClampY0();
                // The climb direction comes from the camera pitch. Looking up (forward.y 0.7) with
                // full input and climbSpeed 5 moves 3.5 units per second upward. Abs on the input
                // means backward input also climbs in the look direction.
                var direction = cam.transform.forward.y;

                soldier.tf.Translate(0, direction * Mathf.Abs(soldier.controller.inputVertical) * climbSpeed * Time.deltaTime, 0);
            }
        }
    }
}
