using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Zalritor.QA;

namespace Zalritor {
public class UpgradesUI : MonoBehaviour {

	public AudioClip upgradeSnd; // for garage buy/sell controls
	public static UpgradesUI s;

	[SerializeField] Text totalBucks;

	[SerializeField] Sprite[] dotsImgs; // possible dots images(0-6 levels)


	[SerializeField] GameObject plusMinusPanel, // panel holding upgradeDotsPanels
	costsPanel,
	dotsPanel; // panel holding upgradeDots

	void Awake() {
		s = this;
	}

	void Start() {
		Invoke ("updateView", 0);
        GameEventRaiser.s?.RaiseGarageReady();
    }

	public void updateView() {
		totalBucks.text = "$" + mgExtensions.Commas (phpLogin.curMotorBucks);

		//create an array that will hold the comprehensive list of upgrades that we want before we start changing things
		int[] tempUpgs = new int[Game.totalUpgrades]; 

		//make sure our array of upgrades is populated correctly
		for (int i = 1; i <= Game.totalUpgrades; i++) { 
			tempUpgs[i-1] = phpLogin.getUpgradePref(Game.chosenCarNum, i);
		}
		for (int i = 1; i <= Game.totalUpgrades; i++) {
			//at this point, we want to use tempUpgs as our iterator when we look to set the dots and costs

			int upgradeLevel = tempUpgs[i - 1];
			
			dotsPanel.transform.GetChild(i - 1).
						GetComponent<Image>().sprite = dotsImgs[upgradeLevel];
						
			int thisCost  = Game.costForUpgrade(upgradeLevel);
			string cost = "$" + thisCost.ToString();
			if (upgradeLevel >= GameData.s.settings.maxUpgradeLevelPerStat) {
				cost = "Maxed";
			}
			costsPanel.transform.GetChild(i-1).GetComponent<Text>().text = cost;
			plusMinusPanel.transform.GetChild(i - 1).GetChild(0).gameObject.SetActive (upgradeLevel > 0);
			plusMinusPanel.transform.GetChild(i - 1).GetChild(1).gameObject.SetActive((phpLogin.curMotorBucks >= thisCost && upgradeLevel < GameData.s.settings.maxUpgradeLevelPerStat));
		}
	}

	public void change(Button btn, int index) {
		index++;

		bool dirNeg = false, dirPos = false;
		if (btn) {
			dirNeg = btn.name.ToLower ().Contains ("minus");
			dirPos = btn.name.ToLower ().Contains ("plus");
		}

		int[] tempUpgs = new int[Game.totalUpgrades]; // define an array of ints to hold Upgrade levels

		//populate the array
		for (int i = 1; i <= Game.totalUpgrades; i++) { 
			tempUpgs[i-1] = phpLogin.getUpgradePref(Game.chosenCarNum, i);
		}

		//BEGIN OPERATIONS
		string formTag = phpLogin.formLogin + "." + Game.chosenCarNum.ToString() + "." + index.ToString();
		int curLevel = tempUpgs[index -1]; //establish the current (pre-change) level of the target rating

		int cost = Game.costForUpgrade (curLevel);
		int lastCost = 0;
		if (curLevel > 0) {
			lastCost = Game.costForUpgrade (curLevel - 1);
		}
		if (curLevel > 0 & dirNeg) { // MINUS
			PlayerPrefs.SetInt (formTag, curLevel - 1);
			phpLogin.curMotorBucks += lastCost; //refund
			if (upgradeSnd != null) {
				AudioSource.PlayClipAtPoint(upgradeSnd, Camera.main.transform.position);
			}
		}
		if ((phpLogin.curMotorBucks >= cost) && (curLevel < GameData.s.settings.maxUpgradeLevelPerStat)) {
			if (dirPos) { // PLUS

				PlayerPrefs.SetInt(formTag, (curLevel + 1));
				phpLogin.curMotorBucks -= cost; // take the money for this increase operation
				if (upgradeSnd != null) {
					AudioSource.PlayClipAtPoint(upgradeSnd, Camera.main.transform.position);
				}
			}
		}
		updateView();
	}
}
}
