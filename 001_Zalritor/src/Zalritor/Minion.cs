/*
 * Turns a car into a follower that keeps formation beside an owner car. init gives it its own
 * Player with the owner's team, numbers it from the static cID counter, places it next to the
 * owner, and sets up its entity. Even ids ride sepX to the owner's right and odd ids to the left,
 * and FixedUpdate also offsets them by sepZ along the owner's forward axis. Each step eases
 * position and rotation toward that slot.
 */
using UnityEngine;

namespace Zalritor
{
public class Minion : MonoBehaviour
{
    public string nickname = "Minion";
    public  float          lerpPos = 1;
    public  float          lerpRot = 1;
    public  float          sepX    = 5;
    public  float          sepZ    = -1;
    [HideInInspector]
    public  Transform      tf;
    [HideInInspector]
    public  Rigidbody      rb;
    private int            id;
    private PlayerEntity   curEntity;
    private Player         player;
    public static   int          cID = 1;
    public bool            turboDesired    => ownerCar.turboActive;
    private         AudioSource  audioSrc;

    [System.NonSerialized]
    public  mgCar          ownerCar;
    private mgCar          car;

    public void init( mgCar ownerCar )
    {
        car = GetComponent<mgCar>();
        this.ownerCar = ownerCar;
        car.isMinion = true;
        car.minion = this;
        player = gameObject.AddComponent<Player>();
        // cID starts at 1 and is incremented before use, so the first minion gets id 2 and takes
        // the right side.
        cID++;
        this.id = cID;
        player.init( false, cID, cID, ownerCar.player.teamName, 1, true );
        player.nickname = nickname + " " + cID;
        tf = transform;
        tf.position = ownerCar.tf.position + 
            (id % 2 == 0 ? ownerCar.tf.right * sepX : -ownerCar.tf.right * sepX );
        tf.rotation = ownerCar.tf.rotation;
        rb = GetComponent<Rigidbody>();
        curEntity = GetComponent<PlayerEntity>();
        // Zero minions on the minion's own entity, so it does not have followers of its own.
        curEntity.numMinions = 0;
        audioSrc = GetComponent<AudioSource>();
        curEntity.init();
        curEntity.insertPlayer( player, false );
        gameObject.tag = "Minion";
    }

    private void FixedUpdate()
    {
        Vector3 ownTarg = ownerCar.tf.position + 
                    ((ownerCar.tf.forward * sepZ) + 
                    (id % 2 == 0 ? ownerCar.tf.right * sepX : -ownerCar.tf.right * sepX ) );
        // Keeping the minion's own height means only horizontal position is pulled toward the
        // slot.
        ownTarg.y = tf.position.y;
        // Moves a fraction fixedDeltaTime × lerpPos of the remaining gap each step: with 0.02 and
        // 1, that is 2 percent.
        tf.position = Vector3.Lerp( tf.position, ownTarg, Time.fixedDeltaTime * lerpPos );
        tf.rotation = Quaternion.Lerp( tf.rotation, ownerCar.tf.rotation, Time.fixedDeltaTime * lerpRot );
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }
}
}
