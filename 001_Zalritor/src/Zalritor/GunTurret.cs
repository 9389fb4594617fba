using UnityEngine;

namespace Zalritor {
public class GunTurret : MonoBehaviour {


	public GameObject fireBlastPrefab;

	public Transform aimDummyTF;
	[System.NonSerialized]
	public GameObject turretObj;
	[System.NonSerialized]
	public GameObject shaftObj;
	GameObject gunTipObj;


	public float retractZ = 0.5f;
	float gunTipZ;
	public float unRetractSpeed = 2;

	public float shaftClampXrot = 13;


	Vector3 turretIdlePos;

	Transform tf;

	mgGun gun;


	void Start() {

		tf = transform;
		gun = GetComponent<mgGun>();



		if (tf.parent.Find("Turret")) {

			turretObj = tf.parent.Find("Turret").gameObject;
			shaftObj = turretObj.transform.Find("Shaft").gameObject;
			gunTipObj = shaftObj.transform.Find("GunTip").gameObject;
			gunTipZ = gunTipObj.transform.localPosition.z;

			turretIdlePos = turretObj.transform.localPosition;

		}



	}

	// Update is called once per frame
	void Update () {


		if (!gun.isEnabled) { return; }

		Quaternion lastRot = turretObj.transform.localRotation;

		turretObj.transform.LookAt(gun.aimPos);


		if (!gun.isPanning) {
			// rotate turret smoothly towards the target
			turretObj.transform.localRotation = Quaternion.Slerp( lastRot, turretObj.transform.localRotation, gun.speedRotClient * Time.deltaTime );
		}

		// ensure we're only rotating along the horizontal axis
		turretObj.transform.localEulerAngles = new Vector3( 0, turretObj.transform.localEulerAngles.y, 0 );



		lastRot = shaftObj.transform.localRotation;

		shaftObj.transform.LookAt(gun.aimPos);


		if (!gun.isPanning) {
			// rotate shaft smoothly towards the target
			shaftObj.transform.localRotation = Quaternion.Slerp( lastRot, shaftObj.transform.localRotation, gun.speedRotClient * Time.deltaTime );
		}


		// ensure the shaft only rotates around its local x axis
		shaftObj.transform.localEulerAngles = new Vector3( shaftObj.transform.localEulerAngles.x, 0, 0 );

		if(shaftObj.transform.localEulerAngles.x > shaftClampXrot && shaftObj.transform.localEulerAngles.x < 180) {

			shaftObj.transform.localEulerAngles = new Vector3( shaftClampXrot, shaftObj.transform.localEulerAngles.y, shaftObj.transform.localEulerAngles.z );
		}


		tf.position = gun.firePoint.transform.position;



		Vector3 tipPos = gunTipObj.transform.localPosition;

		// slowly unretract the gun tip to prepare for the next shot
		if (tipPos.z<gunTipZ) {
			tipPos.z = Mathf.Lerp( tipPos.z, gunTipZ, Time.deltaTime*unRetractSpeed*0.7f );
			gunTipObj.transform.localPosition = tipPos;
		}

		// slowly unretract the turret to prepare for the next shot
		turretObj.transform.localPosition = Vector3.Lerp( turretObj.transform.localPosition,turretIdlePos,Time.deltaTime*unRetractSpeed );

	}


	public void recoilTurret() {

		// "recoilling" means pushing back along the local posZ
		gunTipObj.transform.localPosition = new Vector3( gunTipObj.transform.localPosition.x, gunTipObj.transform.localPosition.y, -retractZ );
		turretObj.transform.Translate(0,0,-retractZ*2);

	}














}

}
