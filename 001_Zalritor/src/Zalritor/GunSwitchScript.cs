/*
 * Spawns one controller per prefab in GameData.s.settings.soldierGuns under this object, then
 * shows only the selected one. Number keys switch guns, except while the current gun's noSwitch is
 * set, and the UI texts show the weapon name and ammo.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class GunSwitchScript : MonoBehaviour
	{
		[Header("UI Components")]
		public Text totalAmmoText;
		public Text ammoLeftText;
		public Text currentGunText;

		private GunController[] guns = null;

		private ArmControllerScript currentGun;

		private void Awake()
		{
			var prefabs = GameData.s.settings.soldierGuns;
            guns = new GunController[prefabs.Length];
			for (int i = 0; i < prefabs.Length; i++) {
				var prefab= prefabs[i];
				guns[i] = Instantiate(prefab);
				guns[i].transform.parent = transform;
				guns[i].transform.localPosition = prefab.transform.localPosition;
				guns[i].transform.localRotation = prefab.transform.localRotation;
			}

            // Every prefab must be an ArmControllerScript: this as-cast yields null otherwise, and
            // the hard cast in Update throws.
            currentGun = guns[0] as ArmControllerScript;
	        changeGun(0);
			currentGunText.text = currentGun.weaponName;
			totalAmmoText.text = guns[0].GetComponent<ArmControllerScript>().ShootSettings.ammo.ToString();
			ammoLeftText.text = guns[0].GetComponent<ArmControllerScript>().currentAmmo.ToString();
		}

		private void Update()
		{
			ammoLeftText.text = currentGun.currentAmmo.ToString();
			
			if(Input.anyKeyDown == false)
				return;

			if (currentGun.noSwitch)
				return;

			// Key "1" selects guns[0], "2" selects guns[1], and so on.
			for (int i = 1; i <= guns.Length; i++) {
				if(Input.GetKeyDown(i.ToString())) {
					changeGun(i - 1);
					totalAmmoText.text = guns[i - 1].clipSize.ToString();
					currentGun = (ArmControllerScript)guns[i - 1];
					currentGunText.text = currentGun.weaponName;
				}
			}	
		}

		void changeGun(int num) {
			for (int i = 0; i < guns.Length; i++) {
				if (i == num) {
					guns[i].gameObject.SetActive(true);
				} else {
					guns[i].gameObject.SetActive(false);
				}		
			}
		}
	}
}
