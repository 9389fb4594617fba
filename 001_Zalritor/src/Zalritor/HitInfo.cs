/*
 * A plain data holder pairing a hit's relative position with a velocity.
 */
using UnityEngine;

namespace Zalritor {
public class HitInfo {

	public Vector3 relativePos;
	public Vector3 velocity;

	public HitInfo(Vector3 relativePos, Vector3 velocity) {
		this.relativePos = relativePos;
		this.velocity = velocity;
	}


}

}
