/*
 * Builds the reticle dropdown from one shared list fed by three sources: the default reticle from
 * lobby settings, sprites in a local player data folder, and images fetched over HTTP. Start
 * adopts an already filled GameData.s.reticleSprites list when there is one, merges the local
 * sprites, then starts the download unless the static isLoadedFromWeb flag shows it has finished.
 * RefreshUI reads the stored preference through the sibling SetPref and adds any missing options.
 */
using System.Collections;
using System.Collections.Generic;
using Zalritor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

[RequireComponent(typeof(Dropdown))]
public class DropdownFillOptionsWeb : MonoBehaviour, ISpriteHolder
{
	//Local Computer
	[Header("Local Computer")]
	[SerializeField] private string readSpritesFromPersistentPlayerDataDir = "Icons";

	//Web
	[Header("Web")] 
	private string urlPath = "https://reticles.example/g/shared/reticles/";
	[SerializeField] private string filePath = "imgs/";
	[SerializeField] private string phpGetFileList = "GetFileList.php";

	/// <summary>
	/// Set only after every image downloads, so a failed run leaves it false and the next Start
	/// tries again.
	/// </summary>
	public static bool isLoadedFromWeb;
	List<Sprite> spriteList;
	string defaultReticleName;
	
	private SetPref setPref;
	private Dropdown dropdown;
	
	public Sprite GetSprite(string spriteName)
	{
		return GameData.s.GetReticleSprite(spriteName);
	}
	public void ReloadLocalComputer()
	{
		print("ReloadLocalComputer");
		if ( readSpritesFromPersistentPlayerDataDir.Length > 0 ) {
			print("readSpritesFromPersistentPlayerDataDir: "+readSpritesFromPersistentPlayerDataDir);
			var list = PersistentData.GetSprites( readSpritesFromPersistentPlayerDataDir );
			foreach (var sp in list) {
				if ( SpriteListContainsName( sp.name ) == false ) {
					spriteList.Add( sp );
				}
			}
			// Assigns the same list object, so later web additions to spriteList also appear in
			// GameData.s.reticleSprites.
			GameData.s.reticleSprites = spriteList;
		}
		RefreshUI();
	}
	
	void Start ()
	{
		dropdown = GetComponent<Dropdown>();
		setPref = GetComponent<SetPref>();
		if (spriteList == null) {
			spriteList = new List<Sprite>();
		}
		if ( spriteList.Contains( GameData.s.lobbySettings.defaultReticle ) == false )
			spriteList.Insert( 0, GameData.s.lobbySettings.defaultReticle );
		
		if ( GameData.s.reticleSprites != null && GameData.s.reticleSprites.Count > 0 ) {
			spriteList = GameData.s.reticleSprites;
		}
		else {
			GameData.s.reticleSprites = spriteList;
		}
		
		defaultReticleName = GameData.s.lobbySettings.defaultReticle.name;

		ReloadLocalComputer();
		if (isLoadedFromWeb == false)
			StartCoroutine( LoadSpritesFromWeb() );
		else RefreshUI();
	}

	void RefreshUI()
	{
		// An empty string means no preference is stored yet. In that case defaultReticleName is
		// written through SetPref, whose change event also reaches listeners such as
		// SetReticlePref.
		var valBefore = PlayerPrefs.GetString( setPref.prefName );
		GameData.s.preferredReticle = GetSprite( valBefore );
		defaultReticleName = GameData.s.lobbySettings.defaultReticle.name;

		if ( valBefore.Length > 0 ) {
			setPref.Set( valBefore );
		}
		else {
			//put the default if not already set
			setPref.Set( defaultReticleName );
		}
		
		dropdown.captionImage.sprite = GameData.s.preferredReticle;
		dropdown.captionImage.enabled = true;
			
		foreach (Sprite sp in GameData.s.reticleSprites) {
			if (DropdownContains( sp.name ) == false ) {
				if ( sp == null ) {
					dropdown.options.Add( new Dropdown.OptionData( "" ) );
				}
				else {
					var optData = new Dropdown.OptionData( sp.name, sp );
					dropdown.options.Add( optData );
					
					if ( optData.text == valBefore ) {
						// Selecting the stored name as it is added makes the dropdown open on the
						// saved choice. An unknown name leaves the current value.
						dropdown.value = dropdown.options.Count-1;
					}
				}
			}
		}
	}
	
	IEnumerator LoadSpritesFromWeb()
	{
		var uri = urlPath + phpGetFileList;
		print(">>> LoadSprites: "+uri);

		UnityWebRequest listReq = UnityWebRequest.Get( uri );
		yield return listReq.SendWebRequest();

		if ( listReq.hasError() ) {
			Debug.LogError (  listReq.error + ":" + listReq.downloadHandler.text );
			yield break;
		}
		
		// The reply is split on commas. For example ",a.png,b.png" gives an empty first entry,
		// which the loop skips.
		var fileNames = listReq.text().Split( "," [0] );
		listReq.Dispose();
		if (fileNames == null)
		{
			Debug.LogError("FileNames==null");
			yield break;
		}

		foreach ( string fileName in fileNames ) {
			if (fileName.Length == 0) //skip first empty string
				continue;
			
			var imgUri = urlPath + filePath + fileName;
			UnityWebRequest imgReq = UnityWebRequestTexture.GetTexture(imgUri);
			yield return imgReq.SendWebRequest();
			
			if ( imgReq.hasError() ) {
				Debug.LogError (  imgReq.error + ":" + imgReq.downloadHandler.text );
				// One failed image ends the loop without setting isLoadedFromWeb or refreshing,
				// but sprites already added stay in the list.
				yield break;
			}
			
			var webTexture = DownloadHandlerTexture.GetContent(imgReq);
			webTexture.filterMode = FilterMode.Point;
			// Convert Texture --> Sprite
			var newWebSprite = Sprite.Create( webTexture, new Rect(0.0f, 0.0f, webTexture.width, webTexture.height), new Vector2(0.5f, 0.5f) );
			newWebSprite.name = fileName;
			if ( SpriteListContainsName( fileName ) == false ) {
				spriteList.Add( newWebSprite );
			}
		}
		isLoadedFromWeb = true;
		
		RefreshUI();
	}
	
	bool SpriteListContainsName( string fileName )
	{
		foreach ( var sp in spriteList ) {
			if ( sp.name == fileName  ) return true;
		}
		return false;
	}
	
	bool DropdownContains( string spName )
	{
		foreach ( var opt in dropdown.options ) {
			if ( opt.text == spName  ) return true;
		}
		return false;
	}
}
