/*
 * Turns collisions reported through OnCarCollisionEnter into crush damage on the mgCar above this
 * zone. Contacts from layers other than Vehicle or Player, or without a rigidbody, are ignored.
 * Damage applies to pickups, to neutral victims, and to players of a different team or a neutral
 * enemy. It is skipped within 2 s of either side's respawn, or when the enemy is the victim.
 */
using UnityEngine;

namespace Zalritor {

internal class CarDmgZone : MonoBehaviour {
    public static int cDmg;
    public float pushForce;

    mgCar victim;
    Game g;

    void Awake () {
        victim = transform.GetComponentInParents<mgCar>();
    }

    void Start () {
        g = Game.s;
    }

    public void OnCarCollisionEnter(Collision collision, PlayerEntity enemy) {
        HandleCollision(collision, enemy);
    }

    public float dmgCoef = 6f;

    void HandleCollision(Collision collision, PlayerEntity clientPentity) {
        if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Vehicle") &&
            collision.collider.gameObject.layer != LayerMask.NameToLayer("Player")) {
            return;
        }
        if (collision.collider.attachedRigidbody == null) {
            return;
        }

        if (victim.isPickUp || ((victim.hasPlayer && victim.player.teamName == "neutral") || (victim.hasPlayer && (clientPentity.player.teamName != victim.player.teamName || clientPentity.player.teamName == "neutral" )) ) ) {
            if (clientPentity.player.secsSinceKilled < 2f || (victim.hasPlayer && victim.player.secsSinceKilled < 2f)) {
                print("No Damage during SPAWN!");
                return;
            }
            if (clientPentity == victim) {
                print("ABORT enemy and car are the same!");
                return;
            }
            // Damage stays negative: 0.25 of the contact speed, plus velDifColDmg times the
            // velocity difference only when the enemy is faster. A contact speed of 20 gives -5
            // before the coefficients.
            float dmg = -collision.relativeVelocity.magnitude * 0.25f;
            Vector3 relativeVelocity = clientPentity.rb.linearVelocity - victim.rb.linearVelocity;
            if (clientPentity.curVelMag > victim.curVelMag) {
                dmg -= relativeVelocity.magnitude * GameData.s.settings.velDifColDmg;
            }
            if (pushForce > 0 ) {
                // The push is a velocity change along the offset from the enemy to the victim,
                // scaled by 1/1000, so it grows with the distance between centres.
                Vector3 direction = victim.tf.position - clientPentity.tf.position;
                victim.rb.AddForce(direction * pushForce * 0.001f, ForceMode.VelocityChange);
            }
            dmg *= dmgCoef;
            dmg *= GameData.s.settings.globalCollisionDmgCoef;
            Vector3 colDis = transform.position - collision.transform.position;
            dmg = Zalritor.Core.Math.DamageMath.ApplyArmor(dmg, victim.armorCoef);
            float dmgCaused = clientPentity.player.doDamage(victim, dmg, colDis, PlayerEntity.InjuryCause.CarCrush);
            // Feedback and timeOfLastDmgZoneCollision update only when doDamage reports nonzero
            // damage; the shown number is made positive and scaled for display.
            if (dmgCaused != 0f) {
                g.informDmg(-dmgCaused, transform.position + clientPentity.tf.forward + g.carCam.camTF.forward * 2, victim.rb.linearVelocity);
                g.inform("CRUSH  " + Mathf.RoundToInt(-dmgCaused*GameData.s.settings.dmgDisplayCoef) + " !", 0.5f);
                victim.timeOfLastDmgZoneCollision = Time.time;
            }
        }
    }
}

}
