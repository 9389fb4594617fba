/*
 * Each LateUpdate moves all three joints by the first joint's drift from its Awake local position,
 * which holds that joint in place. Start disables the object when its player exists and is not the
 * client.
 */
using UnityEngine;

namespace Zalritor {
public class Antennae : MonoBehaviour {
	public GameObject[] jointObjs;

	Vector3 goalPos;

	void Awake () {
		goalPos = jointObjs[0].transform.localPosition;
	}

	void Start () {
		PlayerEntity pe = transform.GetComponentInParents<PlayerEntity>();
		if (pe.player && !pe.player.isClient) {
			gameObject.SetActive(false);
			Destroy(this);
		}
	}

	void LateUpdate () {
		Vector3 dis = goalPos - jointObjs[0].transform.localPosition;
		jointObjs[0].transform.localPosition += dis;
		jointObjs[1].transform.localPosition += dis;
		jointObjs[2].transform.localPosition += dis;
	}
}

}
