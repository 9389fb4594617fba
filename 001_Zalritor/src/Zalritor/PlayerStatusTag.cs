/*
 * Shows a running total of recent damage above a player, and clears it one second after the last
 * hit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class PlayerStatusTag : MonoBehaviour
	{
		public GameObject healthPanelObj;
		public RectTransform healthRect;
		Text dmgSumTxt;
		float recentDmgSum;

		void Awake()
		{
			dmgSumTxt = healthRect.parent.Find("Sum").GetComponent<Text>();
			clearDmgTxt();
			healthPanelObj.SetActive( false );
		}

		public void showDmg( float dmg )
		{
			// Zero and positive values are ignored, so only damage adds to the sum.
			if(dmg >= 0)
				return;

			recentDmgSum += dmg;

			// Example: hits of -12.4 and -7.3 with a coefficient of 1 give -19.7, which is shown
			// as "-20".
			dmgSumTxt.text = Mathf.RoundToInt( this.recentDmgSum * GameData.s.settings.dmgDisplayCoef ) + "";

			// Restarting the timer keeps the sum growing while hits arrive less than a second
			// apart.
			CancelInvoke( "clearDmgTxt" );
			Invoke( "clearDmgTxt", 1.0f );
		}

		void clearDmgTxt()
		{
			this.recentDmgSum = 0;
			this.dmgSumTxt.text = "";
		}
	}
}
