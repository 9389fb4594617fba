/*
 * An asset that rebuilds its rank table whenever it is edited in the inspector, splitting maxMMR
 * evenly across the subdivided badges.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor {
[CreateAssetMenu(fileName = "TournamentSettings", menuName = "TournamentSettings")]
public class TournamentSettings : ScriptableObject {

	public int maxMMR = 2000;
	public int subdivides = 3;

	public string[] rankBadges = new string[]{
		"Bronze",
		"Silver",
		"Gold",
		"Platinum",
		"Diamond",
		"Champion",
		"Grand Champion",
		"Tank Legend",
	};

	[System.Serializable]
	public class Rank {
		public string name;
		public float MMR;
	}
	public List<Rank> ranks;


	void OnValidate() {

		ranks = new List<Rank>();


		// Every badge but the last gets subdivides ranks and the last gets one. For example, 8
		// badges with subdivides 3 give 1 + 7×3 = 22 ranks, and integer division gives 2000/22 =
		// 90 MMR per rank.
		int numRanks = 1 + (rankBadges.Length-1) * subdivides;
			
		int mmrPerRank = maxMMR / numRanks;

		float curMMR = 0;

		for (int i=0; i<rankBadges.Length; i++) {
		
			string curRankBadge = rankBadges[i];

			for (int offset=1; offset<=subdivides; offset++) {
				string rankName = string.Format("{0} {1}",curRankBadge,offset);

				ranks.Add( new Rank {
					name=rankName,
					MMR = curMMR,
				});

				if (i==rankBadges.Length-1) { break; }

				curMMR += mmrPerRank;

			}


		}


	}




}

}
