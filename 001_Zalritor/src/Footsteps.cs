/*
 * Plays one footstep sound per call to doSound, picking a random clip by the state of the
 * mgSoldier on the root object: climbing, on water, or the ground material named by its
 * controller. Nothing plays unless the soldier is alive, and ground steps also need the controller
 * grounded and at least 0.4 s since its last landing. Water sounds play as a detached one-shot at
 * this position, while ground and climb sounds play through audioSrc scaled by masterVol. Start
 * must run before doSound, since it caches the soldier.
 */
using UnityEngine;
using Zalritor;



public class Footsteps : MonoBehaviour {
    public AudioSource audioSrc;
    public float masterVol = 0.1f;
    public float footstepFreq = 7f;
    /// <summary>
    /// Volume of the last chosen clip; it is multiplied by masterVol for audioSrc but passed
    /// unscaled for water.
    /// </summary>
    private float volumeAmt = 1f;
    [HideInInspector]
    public GameObject playerObj;
    [HideInInspector]
    private Transform cameraTransform;
    private AudioClip footStepClip;
    public AudioClip[] dirtSteps;
    public AudioClip[] mudSteps;
    public AudioClip[] concreteSteps;
    public AudioClip[] woodSteps;
    public AudioClip[] metalSteps;
    public AudioClip[] waterSounds;
    public AudioClip[] climbSounds;
    public float dirtStepVol = 1f;
    public float mudStepVol = 1f;
    public float concreteStepVol = 1f;
    public float woodStepVol = 1f;
    public float metalStepVol = 1f;
    public float waterSoundVol = 1f;
    public float climbSoundVol = 1f;


    /// <summary>
    /// Looked up on the root object in Start; doSound reads isAlive, onLadder, isOnWater and
    /// controller from it.
    /// </summary>
    mgSoldier soldier;
    Transform tf;

    void Start() {
        tf = transform;
        soldier = tf.root.GetComponent<mgSoldier>();
        playerObj = tf.gameObject;
    }
  
    public void doSound() {
        if (soldier.isAlive) {
            if (!soldier.onLadder) {
                // Water takes priority over the surface material; with no water clips it falls
                // through to the ground check below.
                if (soldier.isOnWater ) {
                    if (waterSounds.Length > 0) {
                        // Integer Random.Range excludes the upper bound, so the index is always
                        // from 0 to Length-1.
                        footStepClip = waterSounds[Random.Range(0, waterSounds.Length)];
                        volumeAmt = waterSoundVol;
                        // PlayClipAtPoint uses neither audioSrc nor masterVol, so water plays at
                        // waterSoundVol alone, such as 1 rather than 0.1.
                        AudioSource.PlayClipAtPoint(footStepClip, tf.position, volumeAmt);
                        return;
                    }
                }

                // A landing at time 10.0 suppresses ground steps until 10.4.
                if( soldier.controller.isGrounded && (soldier.controller.prevLandTime + 0.40f) < Time.time ){
                    // Material names are matched exactly; a matched surface with an empty clip
                    // array plays nothing.
                    if(soldier.controller.curStandingOnMaterial == "Mud"){
                        if (mudSteps.Length > 0) {
                            footStepClip = mudSteps[Random.Range(0, mudSteps.Length)];
                            volumeAmt = mudStepVol;
                        } else {
                            return;
                        }
                    }else if (soldier.controller.curStandingOnMaterial == "Concrete") {
                        if (concreteSteps.Length > 0) {
                            footStepClip = concreteSteps[Random.Range(0, concreteSteps.Length)];
                            volumeAmt = concreteStepVol;
                        } else {
                            return;
                        }
                    }else if (soldier.controller.curStandingOnMaterial == "Wood") {
                        if (woodSteps.Length > 0) {
                            footStepClip = woodSteps[Random.Range(0, woodSteps.Length)];
                            volumeAmt = woodStepVol;
                        } else {
                            return;
                        }
                    }else if (soldier.controller.curStandingOnMaterial == "Metal") {
                        if (metalSteps.Length > 0) {
                            footStepClip = metalSteps[Random.Range(0, metalSteps.Length)];
                            volumeAmt = metalStepVol;
                        } else {
                            return;
                        }
                    }else if (soldier.controller.curStandingOnMaterial == "Dirt") {
                        if (dirtSteps.Length > 0) {
                            footStepClip = dirtSteps[Random.Range(0, dirtSteps.Length)];
                            volumeAmt = dirtStepVol;
                        } else {
                            return;
                        }
                    }else if (soldier.controller.curStandingOnMaterial == "Air") {
                        // don't play sound in air
                        footStepClip = null;
                        volumeAmt = 0f;
                    }else{
                        // Any unrecognised material name falls back to the dirt clips.
                        if (dirtSteps.Length > 0) {
                            footStepClip = dirtSteps[Random.Range(0, dirtSteps.Length)];
                            volumeAmt = dirtStepVol;
                        } else {
                            return;
                        }
                    }

                    if (footStepClip != null) {
                        // For example, concreteStepVol 1 with masterVol 0.1 plays at 0.1.
                        audioSrc.PlayOneShot(footStepClip, volumeAmt * masterVol);
                    }

                }
            } else {
                // Climbing skips the grounded and landing checks entirely.
                if (climbSounds.Length > 0) {
                    footStepClip = climbSounds[Random.Range(0, climbSounds.Length)];
                    volumeAmt = climbSoundVol;
                    audioSrc.PlayOneShot(footStepClip, volumeAmt * masterVol);
                }
            }

        }
    }
}
