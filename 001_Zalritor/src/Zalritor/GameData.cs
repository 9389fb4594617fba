/*
 * Keeps one persistent instance holding the game and lobby settings, the player's choices and
 * sprite lookups. The first instance sets the static s and survives scene loads, and later ones
 * destroy themselves. Flag and reticle sprites are cached in dictionaries by sprite name, and
 * lookups fall back to a default sprite. Map info is matched by comparing AlphaNum of both names,
 * for the active scene or a given name.
 */
using System.Collections.Generic;
using UnityEngine;
using SOA;
using Synua.Core.SOA;
using UnityEngine.SceneManagement;
using Zalritor;

namespace Zalritor {

public class GameData : MonoBehaviour {

	public static GameData s;

	public GameSettings settings;
	public LobbySettings lobbySettings;

	public Choices choices;

	[SerializeField] private StringVar roomNameVar;

	/// <summary>
	/// Reads prefer the StringVar asset when one is assigned; writes go to both so the two stay in
	/// step.
	/// </summary>
	public string chosenRoomName {
		get {
			if (roomNameVar != null) {
				return roomNameVar.Value;
			} else {
				return choices.chosenRoomName;
			}
		}
		set {
			choices.chosenRoomName = value;

			if (roomNameVar != null) {
				roomNameVar.Value = value;
			}
		}
	}


	private Dictionary<string, Sprite> flagSpritesDict;

	[Header("Reticles")]
	public Sprite preferredReticle;
	public List<Sprite> reticleSprites;
	Dictionary<string, Sprite> reticleSpritesDict;


	void Awake() {

		if (s) { Destroy(this.gameObject); return; }

		s = this;

		DontDestroyOnLoad(this.gameObject);


		// The dictionaries are only created when lobbySettings is set, and both sprite getters
		// need them.
		if (lobbySettings) {
			flagSpritesDict = new Dictionary<string, Sprite>();
			reticleSpritesDict = new Dictionary<string, Sprite>();


			if (preferredReticle==null) {
				preferredReticle = lobbySettings.defaultReticle;
			}

			RefreshReticleSprites();
		}
	}


	public Sprite GetFlagSprite(string name) {
		// A miss rescans the flag list, which adds only names not yet cached, and the lookup then
		// falls back to the sprite named XX.
		if (!flagSpritesDict.ContainsKey(name)) {
			RefreshFlagSprites();
		}

		return GetSpriteFromDic(flagSpritesDict,name,"XX");
	}


	public Sprite GetReticleSprite(string name) {

		if (!reticleSpritesDict.ContainsKey(name)) {
			RefreshReticleSprites();
		}

		return GetSpriteFromDic( reticleSpritesDict, name, lobbySettings.defaultReticle.name );
	}




	void RefreshReticleSprites() {
		foreach (Sprite sprite in reticleSprites) {
			if (sprite != null && !reticleSpritesDict.ContainsKey(sprite.name) ) {
				reticleSpritesDict.Add(sprite.name,sprite);
			}
		}
	}

	void RefreshFlagSprites() {
		foreach (Sprite sprite in lobbySettings.flagSprites) {
			if (sprite != null && !flagSpritesDict.ContainsKey(sprite.name) ) {
				flagSpritesDict.Add(sprite.name,sprite);
			}
		}
	}

	Sprite GetSpriteFromDic(Dictionary<string,Sprite> spriteDic , string name, string fallbackName) {
		Sprite sprite;

		// get the requested sprite
		spriteDic.TryGetValue(name,out sprite);

		// if it's there, return early
		if (sprite != null) {return sprite;}

		// otherwise get the fallback sprite
		spriteDic.TryGetValue(fallbackName,out sprite);

		// if it's there, return early
		if (sprite != null) {return sprite;}

		Debug.LogError("OOPS!  Fallback sprite named "+fallbackName+" is missing from: "+spriteDic);

		// if by now we couldn't find a sprite that works, return null :(
		return null;
	}





	private bool showedMissingMapInfo;



	public MapInfo curMapInfo {
		get {
			return s.getMapInfo( SceneManager.GetActiveScene().name );
		}
	}

	public MapInfo getMapInfo(string name) {

		foreach (MapInfo mapInfo in this.settings.maps) {
			if ( mapInfo.name.AlphaNum() == name.AlphaNum() ) {
				return mapInfo;
			}
		}

		// Logs a missing map at most once per instance, and only in the editor and outside the
		// garage.
		if (!showedMissingMapInfo && !Game.s.isInGarage && Application.isEditor) {
			Debug.Log("There is no map info for: "+name);
			showedMissingMapInfo = true;
		}

		// Unknown names get the first map instead of null; hasMap relies on this by checking the
		// returned name again.
		return this.settings.maps[0];

	}

	public bool hasMap(string name) {
		return getMapInfo(name).name.AlphaNum() == name.AlphaNum(); // getMapInfo falls back to the first map
	}

}

}
