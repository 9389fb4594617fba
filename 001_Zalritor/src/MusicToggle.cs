/*
 * Mutes music by disabling the sibling AudioSource. The choice is kept in the "muteMusic"
 * PlayerPrefs int (1 means muted, 0 playing), and the button sprite is swapped to match.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(AudioSource))]
public class MusicToggle : MonoBehaviour
{
	public Sprite onSprite;
	public Sprite offSprite;
	
	private Button bMusic;
	private AudioSource asrc;
	
	private int mutePref;

	void Start()
	{
		bMusic = GetComponent<Button>();
		asrc = GetComponent<AudioSource>();
		bMusic.onClick.AddListener(() => toggleMusic());
		
		// An unset key reads as 0, so music starts enabled.
		updateMutePref( PlayerPrefs.GetInt("muteMusic") );
	}
	
	void toggleMusic()
	{
		updateMutePref( mutePref == 1 ? 0 : 1 );
	}
	
	void updateMutePref( int newPref)
	{
		mutePref = newPref;
		PlayerPrefs.SetInt("muteMusic", mutePref );
		asrc.enabled = mutePref != 1;
		bMusic.image.sprite = mutePref == 1 ? offSprite : onSprite;
	}
}
