/*
 * Fills a Dropdown with sprite options, taken from lobby settings or from a player data folder,
 * and selects the one named by the stored preference. Start gets the sibling SetPref, whose
 * prefName keys the stored choice, then calls reload. When nothing is stored, reload writes
 * defaultPrefValue through SetPref, which also fires its change event. GetSprite answers name
 * lookups for ISpriteHolder users.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

[RequireComponent(typeof(Dropdown))]
public class DropdownFillOptions : MonoBehaviour, ISpriteHolder
{
	[SerializeField] private bool readSpritesFromLobbySettings;
	[SerializeField] private string readSpritesFromPersistentPlayerDataDir = "";
	[SerializeField] private string defaultPrefValue = "XX";

	private SetPref setPref;
	
	private Dropdown dropdown;
	private UnityEngine.Sprite[] sprites;


	public Sprite GetSprite(string spName)
	{
		// Null until reload has read a source, so earlier lookups find nothing.
		if (sprites == null)
			return null;
		foreach (Sprite sp in sprites) {
			if ( sp && sp.name == spName )
				return sp;
		}
		return null;
	}
	
	void Start ()
	{
		dropdown = GetComponent<Dropdown>();
		setPref = GetComponent<SetPref>();
		reload();
	}

	public void reload()
	{
		if (readSpritesFromLobbySettings) {
			sprites = GameData.s.lobbySettings.flagSprites;
		}
		else if ( readSpritesFromPersistentPlayerDataDir.Length > 0 ) {
			var list = PersistentData.GetSprites( readSpritesFromPersistentPlayerDataDir );
			sprites = list.ToArray();
		}

		var startVal = defaultPrefValue;
		var s = PlayerPrefs.GetString( setPref.prefName );
		if ( s.Length > 0 ) {
			startVal = s;
		}
		else {
			//put the default if not already set
			setPref.Set( defaultPrefValue );
		}
		if (sprites == null)
			return;	// no sprite source set: no options to list
		// Seeds the caption once, with the first sprite, only if it is not already shown.
		if (sprites.Length > 0 && !dropdown.captionImage.enabled )
		{
			dropdown.captionImage.sprite = sprites[0];
			dropdown.captionImage.enabled = true;
		}
			
		foreach (Sprite sp in sprites) {
			// Names already listed are skipped, so calling reload again adds no duplicate options.
			if (dropdownContains( sp ? sp.name : "" ) == false ) {
				
				if ( sp == null ) {
					dropdown.options.Add( new Dropdown.OptionData( "" ) );
				}
				else {
					var optData = new Dropdown.OptionData( sp.name, sp );
					dropdown.options.Add( optData );
					if ( optData.text == startVal ) {
						dropdown.value = dropdown.options.Count-1;
					}
				}
			}
		}
			
	}


	private bool dropdownContains( string spName )
	{
		foreach ( var opt in dropdown.options ) {
			if ( opt.text == spName  ) return true;
		}
		return false;
	}
}
