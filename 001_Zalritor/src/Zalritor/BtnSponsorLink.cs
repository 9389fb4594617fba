/*
 * A clickable 3D button that uses its Renderer and OnMouse events, and opens a sponsor web page in
 * the browser when released. Awake shows the cursor and may take the address from the game
 * settings, and Start sets the idle look. Hover either swaps in an overlay texture or brightens
 * the material from gray to white, and exit undoes it. Release plays a sound, restores the base
 * texture and opens the page.
 */
using UnityEngine;

namespace Zalritor {
	class BtnSponsorLink : MonoBehaviour {

		Game g;
		/// <summary>
		/// Holds only host and path, because the click handler adds the https scheme in front.
		/// </summary>
		string parentSiteURL = "sponsor-site.example";

		public Texture btnTexture;
		public Texture btnTextureOV;
		public string levelToLoad;

		public AudioClip soundhover;
		public AudioClip beep;
		public bool QuitButton;

		bool isEnabled = true;

		/// <summary>
		/// Gray level of the idle tint when there is no hover texture: 0.5 gives mid-gray, and
		/// hover raises it to full white.
		/// </summary>
		public float br = 0.5f;

		void Awake() {
			Game.s.setCursor(true);
			// Only a non-empty sponsor setting replaces the default address. Only in that case is
			// the button removed in scenes whose build index is above Game.offsetLevelNum.
			if (GameData.s.settings.sponsor.Length > 0) {
				parentSiteURL = GameData.s.settings.sponsor;
				if (Application.loadedLevel > Game.offsetLevelNum) {
					Destroy (gameObject);
				}
			}
		}

		void Start() {
			if (btnTexture) {
				GetComponent<Renderer>().material.mainTexture = btnTexture;
			}
			g = Game.s;

			// Without a hover texture the hover feedback is a color change, so the idle state
			// starts dimmed to br.
			if (!btnTextureOV && GetComponent<Renderer>() != null) {
				GetComponent<Renderer>().material.color = new Color(br, br, br);
			}
		}

		void OnMouseEnter() { 
			if (!isEnabled) {
				return;
			}
			if ( soundhover != null ) {
				GetComponent<AudioSource>().PlayOneShot( soundhover );
			}

			// The early return leaves the tint alone when the hover effect is a texture swap.
			if (btnTextureOV) {
				GetComponent<Renderer>().material.mainTexture = btnTextureOV;
				return;
			}
			GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f);
		}

		/// <summary>
		/// Unlike enter and click, exit ignores isEnabled, so the idle look comes back either way.
		/// </summary>
		void OnMouseExit() {
			if (btnTexture) {
				GetComponent<Renderer>().material.mainTexture = btnTexture;
			}
			if (!btnTextureOV) {
				GetComponent<Renderer>().material.color = new Color(br, br, br);
			}
		}

		void OnMouseUp() {
			if (!isEnabled) {
				return;
			}
			if (beep) {
				GetComponent<AudioSource>().PlayOneShot(beep);
			}

			if (btnTexture) {
				GetComponent<Renderer>().material.mainTexture = btnTexture;
			}
			// load site!
			Application.OpenURL("https://" + parentSiteURL);
		}
	}
}
