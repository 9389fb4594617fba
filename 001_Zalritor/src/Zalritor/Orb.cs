/*
 * A pickup that flies out when spawned and is pulled toward the local player once within range.
 * Each physics step it measures its squared distance to the client and, inside distThresh, pulls
 * itself closer and damps its velocity. Inside absorbDist it plays a sound, hands itself to the
 * player's entity and dies after deathDelay. Dying destroys it or, with a positive respawnDelay,
 * passes it to BoostManager, which later calls respawn to return it to its start position.
 */
using UnityEngine;

namespace Zalritor
{
    public class Orb : MonoBehaviour
    {
        [Header("Forces")]
        public float explodeForce = 3500;
        public float suckForce = 6000;
        public float distThresh = 4000;
        public float absorbDist = 50;
        [Range(0, 1)] public float damp = 0.2f;

        [Header("Benefits")]
        public float replenishHealth = 10;
        public float replenishTurbo = 10;

        public float respawnDelay;
        public float deathDelay = 1;
        public float absorbSndVol = 1;
        Vector3 startPos;

        [Header("Audio")] public AudioClip[] absorbSnds;

        Rigidbody rb;
        Transform tf;

        void Start()
        {
            tf = transform;
            startPos = tf.position;
            // distThresh is squared once here so FixedUpdate can compare it with a squared
            // distance; 4000 becomes 16,000,000.
            distThresh *= distThresh;

            rb = GetComponent<Rigidbody>();

            if (explodeForce > 0)
            {
                // Each velocity component is random between -0.5 and 0.5 times explodeForce, so
                // each axis starts at most half of explodeForce fast.
                rb.linearVelocity = new Vector3(Random.value - 0.5f, Random.value - 0.5f, Random.value - 0.5f) * explodeForce;
            }
        }

        private bool alive = true;
        private void FixedUpdate()
        {
            if (!alive) { return; }

            if (!Game.s.hasClient) { return; }
            if (!Game.s.client.isAlive) { return; }

            Vector3 path;
            // Any exception while reading the client's position skips this step.
            try { path = Game.s.client.tf.position - rb.position; }
            catch { return; }

            float sqrDistFromPlayer = path.sqrMagnitude; // Slightly faster w/o sqrt
            if (sqrDistFromPlayer < distThresh)
            {
                rb.isKinematic = false;

                if (sqrDistFromPlayer < absorbDist * absorbDist)
                {
                    Audio.Play(absorbSnds[Random.Range(0, absorbSnds.Length)], absorbSndVol);
                    Game.s.client.curEntity.suckOrb(this);
                    // Clearing alive first stops any further pull or absorb while deathDelay runs.
                    alive = false;
                    if (deathDelay > 0) { Invoke("die", deathDelay); } else { die(); }
                    return;
                }

                path.Normalize();
                rb.AddForce(path * suckForce);
                // With damp 0.2, the velocity keeps 80% of itself each step after the pull is
                // added.
                rb.linearVelocity *= 1 - damp;
            }
        }

        void die()
        {
            if (respawnDelay > 0)
            {
                BoostManager.s.absorb(this);
                return;
            }
            Destroy(gameObject);
        }

        public void respawn()
        {
            alive = true;
            tf.position = startPos;
            rb.linearVelocity = Vector3.zero;
            gameObject.SetActive(true);
        }
    }
}
