/*
 * Asset holding the default reticle and the flag sprites that GameData caches by sprite name.
 */
using UnityEngine;

namespace Zalritor {
[CreateAssetMenu(fileName = "LobbySettings", menuName = "LobbySettings", order = 2)]
public class LobbySettings : ScriptableObject {


	[Header("Reticle")]
	public Sprite defaultReticle;

	[Space(20)]
	public Sprite[] flagSprites;



}

}
