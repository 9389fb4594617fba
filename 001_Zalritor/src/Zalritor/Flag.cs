/*
 * Runs a capture-the-flag flag: attaching it to a carrier entity, making it follow that carrier,
 * and sending it home when it is dropped or held too long. Awake records the home transform and
 * registers the flag with FlagManager by team. attachTo drops any other carrier, then shrinks and
 * fades the flag and notifies the network for the local player; drop clears the carrier and always
 * ends in attachToBase. FixedUpdate times each carry and LateUpdate moves the flag onto its
 * carrier, with ownerPentity as the state all these paths read.
 */
using UnityEngine;

namespace Zalritor
{
public class Flag : MonoBehaviour
{
    public TeamName                      teamName;
    [HideInInspector]
    public string                        teamNameTxt;
    [SerializeField]
    private MeshRenderer                 clothRenderer;
    private Material                     clothMaterial;
    private GameObject                   homeBase;
    public GameObject                    icon;
    [HideInInspector]
    public PlayerEntity                  ownerPentity;
    [HideInInspector]
    public Transform                     tf;
    private Game                         g;
    private Transform                    startTrans;
    private GameObject                   trailFX;
    private bool                         hideTrailWhileGrabbed = true;
    private float                        cUpForGrabs;
    private Collider                     grabCol;
    [HideInInspector]
    public bool                          attachedToBase;
    /// <summary>
    /// Compared against time summed from fixedDeltaTime, so this is a limit in seconds.
    /// </summary>
    private int                          deliverTimout = 200;
    private Camera                       cam;
    public float                         grabScaleCoef = 0.5f;

    public bool                          isAttachedToPentity  => ownerPentity != null;

    void Awake()
    {    
        g = Game.s;
        cam = Camera.main;
        tf = transform;
        // Enum name in lower case, e.g. Blue gives "blue"; it builds camera child names such as
        // "carryFlag-blue" and goes into network calls.
        teamNameTxt = teamName.ToString().ToLower();
        grabCol = GetComponent<Collider>();
        clothMaterial = clothRenderer.material;
        // startTrans holds the home position and rotation that attachToBase restores;
        // updateStartPos overwrites them.
        startTrans = tf.Copy();
        if ( tf.Find( "Trail" ) != null )
            trailFX = tf.Find( "Trail" ).gameObject;
        homeBase = tf.root.gameObject;
        if ( teamName == TeamName.Blue ) {
            FlagManager.s.flagBlue = this;
        } else if ( teamName == TeamName.Red ) {
            FlagManager.s.flagRed = this;
        }
    }

    public void updateStartPos()
    {
        startTrans.position = tf.position;
        startTrans.rotation = tf.rotation;
    }

    private void FixedUpdate()
    {
        // The timer runs only while the flag is carried and its grab collider is off; attachTo
        // resets it to zero.
        if ( ownerPentity != null && grabCol.enabled == false )
        {
            cUpForGrabs += Time.fixedDeltaTime;
            if ( cUpForGrabs > deliverTimout )
            {
                // The announcement is shown only when the carrier's enemy team is the same as the
                // client's, meaning the carrier is on the client's team.
                if ( g.hasClient && ownerPentity.player.enemyTeamName == g.client.enemyTeamName )
                    g.inform( ownerPentity.player.enemyTeamName + " Flag has Returned To Base!" );
                if ( ownerPentity.player.isClient )
                    Invoke( "informDeliverTimeout", 2 );
                drop( "Deliver Timeout" );
            } 
        }
    }
    private void informDeliverTimeout()
    {
    	g.inform( "You failed to deliver the Flag within " + deliverTimout + " seconds!" );
    }

    private void LateUpdate()
    {
        if ( Game.arenaMode != ArenaMode.CaptureTheFlag )
            return;
        if ( ownerPentity )
        {
            tf.position = ownerPentity.tf.position;
            tf.rotation = ownerPentity.tf.rotation;
            // After the rotation is copied, Translate works in local space, so flagPos is an
            // offset relative to the carrier.
            tf.Translate( ownerPentity.flagPos );
            if ( ownerPentity.player.isClient && CarCam.s.viewModeCockpit )
            {
                // In cockpit view the local player's flag is raised 10 more units.
                Vector3 flagCockpitPos = new Vector3( 0, 10, 0 );
                tf.Translate( flagCockpitPos );
            }
        }
    }

    public void attachTo( PlayerEntity pentity, string cause )
    {
        db.log( teamNameTxt + " FLAG: attachTo: " + pentity.player.nickname + "  CAUSE: " + cause );
        // Attaching to the current carrier does nothing; a different carrier is first dropped,
        // which sends the flag to base before it is re-attached.
        if ( isAttachedToPentity )
        {
            if ( ownerPentity == pentity )
            {
                db.log( "OOPS! Already attached to: " + pentity.player.nickname );
                return;
            } else
                drop( "Flag>AttachTo(): Replacing Current Owner: " + ownerPentity.player.nickname + " CAUSE: " + cause );
        }
        string msg = pentity.player.nickname + " grabbed " + teamNameTxt + " flag!";
        g.inform( msg, 1 );
        ownerPentity = pentity;
        attachedToBase = false;
        cUpForGrabs = 0;
        grabCol.enabled = false;
        pentity.flagAttached = this;
        // Carried size is relative to the home scale; attachToBase resets the scale to
        // Vector3.one.
        tf.localScale = startTrans.localScale * grabScaleCoef;
        if ( pentity.player.isClient )
        {
            if ( pentity.player.soldier )
                cam.transform.Find( "carryFlag-" + teamNameTxt ).gameObject.SetActive( true );
            else
            {
                // Alpha 0.2 makes the cloth mostly transparent. The local carrier's trail is
                // hidden, while other players' carried flags keep their trail.
                clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 0.2f );
            }
            if ( hideTrailWhileGrabbed )
                trailFX.SetActive( false );
        } else // driving flag so transparent, soldier flag is blended
        {
            clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 0.2f );
            if ( hideTrailWhileGrabbed )
                trailFX.SetActive( true );
        }
        // The icon is hidden only when the local player is carrying the flag.
        icon.SetActive( !pentity.player.isClient );
        if ( ownerPentity.player.isClient )
        {
            if ( ownerPentity.player.soldier )
                cam.transform.Find( "carryFlag-"+teamNameTxt ).gameObject.SetActive( true );
            if ( Game.isMultiplayer )
                ownerPentity.player.netPlayer.grabFlag( teamNameTxt );
        }
    }

    public void attachToBase( string cause )
    {
        db.log( teamNameTxt + " FLAG AttachToBase: " + homeBase.name + " CAUSE: " + cause );
        if ( isAttachedToPentity )
            drop( "Dropping from player and Attaching to Base because: " + cause ); // drop will call AttachToBase()
        icon.SetActive( true );
        if ( hideTrailWhileGrabbed )
            trailFX.SetActive( true );
        clothMaterial.color = new Color( clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 1f );
        attachedToBase = true;
        tf.position = startTrans.position;
        tf.rotation = startTrans.rotation;
        tf.localScale = Vector3.one;
        GetComponent<Collider>().enabled = true;
    }

    public void drop( string cause )
    {
        // Null-conditional access keeps the log line working when no one carries the flag.
        db.log( teamName.ToString() + "Flag Drop from owner: " + ownerPentity?.player?.nickname + "  CAUSE: " + cause );
        if ( ownerPentity != null ) 
        {
            ownerPentity.flagAttached = null;
            // The drop time is stored on the entity that just let go of the flag.
            ownerPentity.prevFlagDroppedTime = Time.time;
            if ( ownerPentity.player.isClient )
            {
                if ( ownerPentity.player.soldier )
                    cam.transform.Find( "carryFlag-" + teamNameTxt ).gameObject.SetActive( false );
                if ( Game.isMultiplayer )
                    ownerPentity.player.netPlayer.dropFlag( teamNameTxt );
            }
            ownerPentity = null;
        }
        attachToBase( "AttachToBase: "+cause );
    }
}
}
