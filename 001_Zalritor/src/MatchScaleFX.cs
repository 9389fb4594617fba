/*
 * Follows matchTF's scale each physics step: listed transforms copy its local scale, and the light
 * range and trail start width scale from their Start values.
 */
using UnityEngine;

public class MatchScaleFX : MonoBehaviour {

	public Transform matchTF;
	public Light light;
	public TrailRenderer trail;
	public Transform[] tfs;

	bool hasLight = false;
	bool hasTrail = false;
	bool hasTFs = false;
	float lightRange;
	float trailStartWidth;

	void Start() {
		hasLight = (light != null);
		hasTrail = (trail != null);
		hasTFs = (tfs.Length > 0);
		if (hasLight)
			lightRange = light.range;
		if (hasTrail)
			trailStartWidth = trail.startWidth;
	}

	void FixedUpdate() {
		// Only the x axis is read, so with non-uniform scale the light and trail follow x alone.
		float scaleCoef = matchTF.localScale.x;
		if (hasTFs) {
			for (int n = 0; n<tfs.Length; n++) {
				tfs[n].localScale = matchTF.localScale;
			}
		}
		if (hasLight) {
			light.range = lightRange*scaleCoef;
		}
		if (hasTrail) {
			trail.startWidth = trailStartWidth*scaleCoef;
		}
	}

}
