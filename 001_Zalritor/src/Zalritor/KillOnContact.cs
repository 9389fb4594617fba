/*
 * Forces the player found through a collision or trigger contact on this object to self-destruct.
 */
using UnityEngine;

namespace Zalritor {
	public class KillOnContact : MonoBehaviour {

		void OnCollisionEnter(Collision col){
			Player player = Game.s.tryGetPlayer(col, true);
			
			if(player) player.selfDestruct("Killed Self!");
		}

		void OnTriggerEnter(Collider col){
			Player player = Game.s.tryGetPlayer(col, true);

			if(player) player.selfDestruct("Killed Self!");
		}
	}
}
