/*
 * Spawns a random number of debris chunks around this object once at start, each through
 * DebriManager.s with a random size and speed.
 */
using UnityEngine;

namespace Zalritor {
public class DebriBurst : MonoBehaviour {

	public int minChunks = 4;
	public int maxChunks = 8;
	public float area = 1;

	public float chunkSize = 1;
	public float velocity=100;
	public float rndVelMag=3;


	void Start() {

		Transform tf = this.transform;

		// The integer Random.Range excludes its max, so the +1 lets maxChunks itself occur: 4 to 8
		// chunks by default.
		int numChunks = Random.Range(minChunks, maxChunks + 1);
		for (int i=0; i<numChunks; i++) {

			float randX = Random.Range(-area,area);
			float randY = Random.Range(-area,area);
			float randZ = Random.Range(-area,area);

			Vector3 randOffset = new Vector3(randX,randY,randZ);


			Vector3 pos = tf.position + randOffset;


			DebriManager.s.spawnDebri( pos, chunkSize * (Random.value+0.1f) , (tf.up*velocity + randOffset*rndVelMag) * (Random.value+0.1f)  );


		}


	}

}

}
