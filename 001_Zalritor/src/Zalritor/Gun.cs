/*
 * Each frame this fires a projectile on left click, spawned at launchPosTF and facing this
 * object's forward. It also turns rotateObj smoothly toward the point under the mouse cursor.
 * getLocalRotAxis supplies the up vector for that look rotation from the chosen axis of this
 * transform.
 */
using UnityEngine;

namespace Zalritor {
public class Gun : MonoBehaviour {

    [SerializeField]
    private GameObject rotateObj;

    [SerializeField]
    private Axis rotateObjAxis;

    [SerializeField]
    private GameObject projectileObj;

    [SerializeField]
    private Transform launchPosTF;

    private Transform tf;
    private Camera cam;


    [SerializeField]
    private float speedRot = 1;

    void Start() {

        tf = transform;
        cam = Camera.main;

    }


    void Update() {

        if (Input.GetMouseButtonDown(0)) {
            GameObject newProjectile = Instantiate( projectileObj,launchPosTF.position,Quaternion.identity);
            newProjectile.transform.LookAt( newProjectile.transform.position + transform.forward);
        }


        Ray ray = cam.ScreenPointToRay( Input.mousePosition );
        // Aims at a point 1000 units along the cursor ray from the camera, measured from this
        // transform, with the chosen local axis as up.
        Quaternion rot = Quaternion.LookRotation(cam.transform.position + ray.direction * 1000 - tf.position, getLocalRotAxis(tf,rotateObjAxis));

        rotateObj.transform.rotation = Quaternion.Slerp(rotateObj.transform.rotation,rot, speedRot * Time.deltaTime);
        // Zeroing local z after the slerp removes any roll the look rotation brought in.
        rotateObj.transform.localEulerAngles = new Vector3( rotateObj.transform.localEulerAngles.x, rotateObj.transform.localEulerAngles.y, 0);

    }

    public static Vector3 getLocalRotAxis(Transform localTF,Axis axis) {
        // Any axis value not handled below keeps world up.
        Vector3 rotAxis = Vector3.up;
        switch (axis) {
            case Axis.Forward:
                rotAxis = localTF.forward;
                break;
            case Axis.Right:
                rotAxis = localTF.right;
                break;
            case Axis.Up:
                rotAxis = localTF.up;
                break;
        }
        return rotAxis;
    }

}

}
