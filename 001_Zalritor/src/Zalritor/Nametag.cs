/*
 * Keeps a player's sidebar info entry and floating name label in step with match state. assignTeam
 * must run first: it registers the info tag, builds and colours the label for non-client players,
 * and starts doUpdate repeating every updateFreq seconds. doUpdate rewrites the sidebar text and
 * decides on each tick whether the label shows, and OnDestroy removes both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class Nametag : MonoBehaviour {



		string teamName="";
		float updateFreq = 1f;

		PlayerInfoSidebarData playerInfoTag;

		GameObject nameTextObj;
		public Text nameText { get; private set; }
		Transform tf;
		Transform camTF;
		RectTransform rectTF;

		Player player;

		/// <summary>
		/// Set to 12 by showEnemyTag and reduced by updateFreq per doUpdate; while it is positive
		/// an enemy's label stays visible.
		/// </summary>
		public float cShowName { get; private set; }  // cooldown showtag

		Image bgImg;
		bool origBGenabled;



		void OnDestroy() {
			if (nameText) Destroy(nameText.gameObject);

			if (CanvasGame.s && CanvasGame.s.infotags != null) CanvasGame.s.infotags.removeTag(playerInfoTag);

		}





		void doUpdate() {

			if (CanvasGame.s) {
				playerInfoTag.showFlag = false;

				if (player) {
					int lvl = player.curLevel;

					// A max level of -1 or less means no cap; otherwise the shown level is
					// clamped, so level 30 in a room capped at 20 shows 20.
					if (GameData.s.choices.chosenRoomMaxLevel > -1 && lvl > GameData.s.choices.chosenRoomMaxLevel) {

						lvl = GameData.s.choices.chosenRoomMaxLevel;
					}

					if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
						playerInfoTag.nickname = player.nickname + "\nK: " + player.killsWon + "  F: " + player.flagsWon + "  Lvl: " + lvl;
						playerInfoTag.showFlag = player.curEntity.flagAttached != null;
					}
					else if ( GameData.s.settings.isSoccarGame ) {
						playerInfoTag.nickname = player.nickname + "\nG: " + player.goalsWon + "  K: " + player.killsWon + "  Lvl: " + lvl;
					}
					else {
						playerInfoTag.nickname = player.nickname + "\nKills: " + player.killsWon.ToString() + "  Lvl: " + lvl;
					}
				}
			}


			// The local player's own label is never managed here; only the sidebar entry above is
			// updated for it.
			if (player.isClient) {
				return;
			}

			if (!nameText) {
				return;
			}


			if (player.isBot && GameData.s.settings.hideBotNames) {
				return;
			}

			if (!Game.s.hasClient) {
				return;
			}

			if (!GameData.s.settings.alwaysShowNicknamesForMap) {
				if (!player.isBot || !GameData.s.settings.alwaysShowBotNames) {
					// Enemy labels count cShowName down first: showEnemyTag's immediate call
					// leaves 11, and the label hides on the twelfth repeating tick after that,
					// about 12 seconds at updateFreq 1.
					if (teamName != Game.s.client.teamName) {
						if (cShowName > 0) {
							cShowName -= updateFreq;
						}
						else {
							nameText.text = "";
							bgImg.enabled = false;
							return;
						}
					}
				}
			}

			if (player.curEntity != null && !player.curEntity.isInCamView) {
				nameText.text = "";
				bgImg.enabled = false;
				return;
			}

			nameText.text = player.nickname;
			bgImg.enabled = origBGenabled;
		}



		public void assignTeam(TeamName _teamName, PlayerEntity pentity) {
			tf = transform;
			player = pentity.player;

			if (camTF == null && Camera.main) camTF = Camera.main.transform;

			teamName = _teamName.ToString().ToLower();

			if (CanvasGame.s) playerInfoTag = CanvasGame.s.infotags.addTag(teamName, player);

			if (!player.isClient) {

				Transform nameTagPos = null;
				if (pentity.transform.Find("NametagPos")) {
					nameTagPos = pentity.transform.Find("NametagPos").transform;
				}
				else {
					// Without the anchor no label is built, so nameText stays null and doUpdate
					// returns right after the sidebar update.
					Debug.LogError("NametagPos is missing on PlayerEntity: " + pentity);
					InvokeRepeating("doUpdate", 0, updateFreq);
					return;
				}
				
				if (nameTagPos) {
					if (nameTextObj == null) {
						nameTextObj = GameObject.Instantiate(GameData.s.settings.playerInfoTagPrefab);
						nameTextObj.transform.SetParent(nameTagPos);
					}

					UIFollowObj uIFollow = nameTextObj.GetComponentInChildren<UIFollowObj>();

					uIFollow.followTF = nameTagPos;

					nameText = uIFollow.GetComponentInChildren<Text>();
					nameText.text = player.nickname;
				}

				rectTF = nameTextObj.GetComponent<RectTransform>();
				bgImg = nameTextObj.GetComponentInChildren<Image>();
				origBGenabled = bgImg.enabled;

				// Any team other than red gets the blue colour; the background reuses the team
				// colour at 10% alpha.
				if (teamName == "red") {
					nameText.color = GameData.s.settings.colorTeamRed;

					Color co = GameData.s.settings.colorTeamRed;
					co.a = 0.1f;
					bgImg.color = co;

				}
				else {
					nameText.color = GameData.s.settings.colorTeamBlue;

					Color co = GameData.s.settings.colorTeamBlue;
					co.a = 0.1f;
					bgImg.color = co;
				}


				pentity.statusTag = nameTextObj.GetComponent<PlayerStatusTag>();


				if ((!player.isClient && GameData.s.settings.alwaysShowNicknamesForMap) || (player.isBot && GameData.s.settings.alwaysShowBotNames)) {
					nameText.text = player.nickname;
				}
			}

			InvokeRepeating("doUpdate", 0, updateFreq);
		}



		public void showEnemyTag() {
			cShowName = 12;
			doUpdate();
		}
	}
}
