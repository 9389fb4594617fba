/*
 * Collects flag spawn points from the children of a named scene object and, when the game starts,
 * either hides both flags or resets them to their bases for capture the flag. In multiplayer it
 * first reads both teams' spawn indices from the room properties. It picks a new spawn index per
 * team either at random or as the point farthest from the local team. flagRed and flagBlue must be
 * assigned before the game starts.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Debug = UnityEngine.Debug;

namespace Zalritor{
//a singleton of sorts
public class FlagManager : MonoBehaviour {
	public static FlagManager s=null;
	public string flagSpawnsParentName = "FlagSpawns";
	[System.NonSerialized]public int curPosNumRed=-1, curPosNumBlue=-1;
	[System.NonSerialized] public Flag flagBlue;
	[System.NonSerialized] public Flag flagRed;
	Transform flagSpawnsTF;
	bool hasMultiSpawns = false;
	readonly List<Vector3> spawns = new List<Vector3>();
	void Awake(){
		// Each Awake overwrites the static, so the last instance to wake is the one reachable
		// through s.
		s = this;
		flagSpawnsTF = GameObject.Find(flagSpawnsParentName)?.transform;
		hasMultiSpawns = flagSpawnsTF != null;
		if (hasMultiSpawns) {
			foreach (GameObject flagSpawn in flagSpawnsTF.GetAllChildren())
				spawns.Add(flagSpawn.transform.position);

		}
	}

	void Start() {
		GameManager.s.OnGameStarted.AddListener(HandleGameStarted);
	}

	void HandleGameStarted() {
		print(this + " HandleGameStarted");
		// Only the red key's presence is checked; the blue key is then expected to hold an int
		// too.
		if (Game.isMultiplayer && PhotonNetwork.room.CustomProperties["flagPosNum_red"] != null) {
			curPosNumRed = (int)PhotonNetwork.room.CustomProperties["flagPosNum_red"];
			curPosNumBlue = (int)PhotonNetwork.room.CustomProperties["flagPosNum_blue"];
		}
		if (Game.arenaMode != ArenaMode.CaptureTheFlag) {
			flagRed.gameObject.SetActive(false);
			flagBlue.gameObject.SetActive(false);
		}
		else {
			flagRed.updateStartPos();
			flagBlue.updateStartPos();
			flagRed.attachToBase("Start()");
			flagBlue.attachToBase("Start()");
		}
	}

	public int GetFlagPosNum(TeamName teamName) {
		if (!Game.s.hasClient) {
			if (teamName == TeamName.Red) {
				curPosNumRed = mgExtensions.rndExclude(curPosNumRed, 0, spawns.Count);
				return curPosNumRed;
			}
			else if (teamName == TeamName.Blue) {
				curPosNumBlue = mgExtensions.rndExclude(curPosNumBlue, 0, spawns.Count);
				return curPosNumBlue;
			}
			// Teams other than Red or Blue get 0 and no stored index changes.
			return 0;
		}
		var distToTeamDict = new Dictionary<int, float>();
		var teammates = Game.s.client.getTeammates();
		// The local entity is added so its own distance counts toward each spawn's total.
		teammates.Add(Game.s.client.curEntity);
		for (var i = 0; i < spawns.Count; i++) {
			var spawn = spawns[i];
			var totalDist = 0f;
			foreach (var teammate in teammates) {
				if (teammate && teammate.tf != null && teammate.isAlive) {
					var dist = Vector3.Distance(spawn, teammate.tf.position);
					totalDist += dist;
				}
			}
			distToTeamDict.Add(i, totalDist);
		}
		// Picks the spawn with the largest summed distance, and ties go to the later pair, e.g.
		// totals {0:10, 1:25, 2:25} give 2. An empty spawn list makes Aggregate throw.
		return distToTeamDict.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
	}

	public Flag getFlagNamed(string name) {
		if (name == flagBlue.teamNameTxt)
			return flagBlue;
		if (name == flagRed.teamNameTxt)
			return flagRed;
		return null;
	}

	public void dropAllFlags(string cause) {
		flagBlue.drop("dropAllFlags: "+cause);
		flagRed.drop("dropAllFlags: "+cause);
	}
}
}
