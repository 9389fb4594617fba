/*
 * Handles weapon switching for the local player. Each frame it reads the number keys and the
 * scroll wheel, and on a switch it refreshes the HUD icon and texts. In multiplayer it also passes
 * the switch to the network player. A coroutine can block input for a fixed delay and then switch
 * to a given gun.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    public class GunventoryClient : Gunventory
    {
        [Header("Client Only")] public bool switchWeaponOnGrenadeThrow = true;
        [Header("UI Components")] public Image iconImg;
        public Text totalAmmoText, ammoLeftText, grenadeAmmoTxt, currentGunText;

        private bool lockGunChange;

        public override void changeGun(int num)
        {
            // Reselecting the current gun returns early, so the UI is not refreshed and no network
            // call is sent.
            if (currentGunID == num) return;
            base.changeGun(num);

            // This runs after base.changeGun, so currentGun already refers to the newly selected
            // weapon.
            iconImg.sprite = currentGun.iconSprite;
            currentGunText.text = currentGun.name;
            totalAmmoText.text = currentGun.clipSize.ToString();
            ammoLeftText.text = currentGun.currentAmmo.ToString();

            if (Game.isMultiplayer) Game.s.client.netPlayer.changeGun(num);
        }

        public void startRevertGun(int gunID)
        {
            StartCoroutine(revertGun(gunID, 2.7f));
        }

        IEnumerator revertGun(int gunID, float delay)
        {
            // While this flag is set, Update ignores switch input; after the delay the flag clears
            // and changeGun runs.
            lockGunChange = true;
            yield return new WaitForSeconds(delay);
            lockGunChange = false;
            changeGun(gunID);
        }

        void Update()
        {
            if (!Game.s.client.curEntity.isAlive) return;
            // The ammo text is refreshed every living frame, even while switching is locked or
            // chat is focused.
            ammoLeftText.text = currentGun.currentAmmo.ToString();
            if (lockGunChange || Game.s.isChatFocused) return;
            int newGunID = -1;
            if (Input.anyKeyDown)
            {
                for (int i = 1; i <= gunContainer.guns.Length.Max(9); i++)
                {
                    if (Input.GetKeyDown(i + ""))
                    {
                        // Key "1" maps to index 0, and a later key in the loop overwrites an
                        // earlier one.
                        newGunID = i - 1;
                    }
                }
            }

            var scroll = Input.GetAxis("Mouse ScrollWheel");
            // Scrolling clamps instead of wrapping: with 3 guns at index 2, scrolling up gives
            // Clamp(3,0,2)=2, which changeGun ignores.
            if (scroll != 0f)
                newGunID = scroll > 0f
                    ? Mathf.Clamp(currentGunID + 1, 0, gunContainer.guns.Length - 1)
                    : Mathf.Clamp(currentGunID - 1, 0, gunContainer.guns.Length - 1);

            // -1 means no switch input was read this frame.
            if (newGunID >= 0) changeGun(newGunID);
        }
    }
}
