/*
 * Listens for the sibling SetPref's change event and looks up the stored name through the sibling
 * ISpriteHolder. It records the sprite as GameData.s.preferredReticle and briefly shows it as the
 * mouse cursor.
 */
using UnityEngine;
using Zalritor;

/// Call when game starts and player changes selection to show the right cursor
/// needs SetPref and ISpriteHolder

[RequireComponent(typeof(SetPref))]
[RequireComponent(typeof(ISpriteHolder))]
public class SetReticlePref : MonoBehaviour
{
	private SetPref setPref;
	private ISpriteHolder spriteHolder;
	
	private void Start()
	{
		setPref = GetComponent<SetPref>();
		setPref.OnPrefValueChange.AddListener( SetPref );

		spriteHolder = GetComponent<ISpriteHolder>();
	}

	void SetPref()
	{
		if ( PlayerPrefs.GetString( setPref.prefName ).Length > 0 ) {
			var spriteName = PlayerPrefs.GetString( setPref.prefName );
			var sprite = spriteHolder.GetSprite( spriteName );
			if ( sprite ) {
				GameData.s.preferredReticle = sprite;
				// The hotspot (16,16) is the centre of a 32 by 32 image. resetCursor restores the
				// default cursor one second later.
				Cursor.SetCursor( sprite.texture, Vector2.one * 16, CursorMode.Auto );
			}
			else {
				Debug.LogError("OOPS! No Sprite named: "+spriteName);
			}
			Invoke( "resetCursor", 1 );
		}
		else {
			Debug.LogError("OOPS! There is no reticle preference to set for: "+setPref.prefName);
		}
	}

	void resetCursor()
	{
		Cursor.SetCursor( null, Vector2.zero, CursorMode.Auto );
	}
}
