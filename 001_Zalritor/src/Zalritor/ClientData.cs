/*
 * Persists the player's bucks, lifetime net worth and owned maps in PlayerPrefs. The constructor
 * loads the saved values and makes itself the static s, and the Bucks setter saves each change and
 * refreshes the buy-maps panel when one exists.
 */
using UnityEngine;
using Zalritor.Core.Keys;

namespace Zalritor {
	public class ClientData {

		public static int chosenMapID = 1;
		public static ClientData s;

		public int Bucks {
			get {
				return bucks;
			}
			set {
				int deltaBucks = value - bucks;

				bucks = value;
				PlayerPrefs.SetInt("bucks", bucks);

				// Only gains raise netWorth, so spending never lowers it.
				if (deltaBucks > 0) {
					netWorth += deltaBucks;
					PlayerPrefs.SetInt("netWorth", netWorth);
				}

				if (UI.BuyMapsPanel.s) UI.BuyMapsPanel.s.updateBucks();
			}
		}
		int bucks;
		public int netWorth;

		public ClientData() {
			s = this;

			bucks = PlayerPrefs.GetInt("bucks");
			netWorth = PlayerPrefs.GetInt("netWorth");

			if (netWorth == 0) {
				netWorth = bucks;
				PlayerPrefs.SetInt("netWorth", netWorth);
			}
		}

		public void chooseMap(int id) {
			chosenMapID = id;
			Debug.Log("chooseMap: " + chosenMapID);
		}

		public void ownMap( int id ) {
			PlayerPrefs.SetInt( PlayerPrefsKeys.OwnedMap( id ), 1 );
		}

		public bool isOwned( int id ) {
			return PlayerPrefs.GetInt( PlayerPrefsKeys.OwnedMap( id ) ) == 1;
		}
	}
}
