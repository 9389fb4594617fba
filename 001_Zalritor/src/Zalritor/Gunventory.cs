/*
 * Gives a soldier its guns and keeps exactly one equipped. init stores the soldier and its mgGun,
 * then either builds fresh controllers from GameData.s.settings.soldierGuns inside the container,
 * replacing the container's array, or initialises the guns the container already holds. changeGun
 * equips the chosen index, unequips every other gun and hands the chosen controller to
 * mgGun.curGunController.
 */
using Zalritor.Core.Keys;
using Zalritor.QA;
using UnityEngine;


namespace Zalritor
{
	public class Gunventory : MonoBehaviour
    {
        private mgGun mgGun;
        private mgSoldier soldier;

        public GunventoryContainer gunContainer { get; protected set; }
       public GunController currentGun { get; private set; }
       public int currentGunID { get; protected set; }

       public virtual void init(mgSoldier soldier, GunventoryContainer gunContainer)
       {
            this.soldier = soldier;
            this.mgGun = soldier.gun;
            this.gunContainer = gunContainer;

            // When the settings list is non-empty, prefab copies replace the container's existing
            // guns.
            if (GameData.s.settings.soldierGuns.Length > 0)
           {
               createGunsFromSettings();
           }
           else
           {
               foreach (var gun in gunContainer.guns) gun.init(soldier);
           }

           // changeGun(0) overwrites this at once; the gun list must hold at least one entry, or
           // index 0 throws.
           currentGunID = -1;
            changeGun(0);
       }

       protected void createGunsFromSettings()
       {
           print("instantiateGunPrefabs "+GameData.s.settings.soldierGuns.Length);
           var prefabs = GameData.s.settings.soldierGuns; 

           gunContainer.guns = new GunController[prefabs.Length];
           
             for (int i = 0; i < prefabs.Length; i++)
             {
                 var prefab = prefabs[i];
                 
                 gunContainer.guns[i] = Instantiate(prefab);
                 gunContainer.guns[i].transform.parent = gunContainer.transform;
                 gunContainer.guns[i].transform.localPosition = prefab.transform.localPosition;
                 gunContainer.guns[i].transform.localRotation = prefab.transform.localRotation;
                 // Each copy keeps its prefab's local position and rotation under the container,
                 // but its scale is reset to one.
                 gunContainer.guns[i].transform.localScale = Vector3.one;
                 
                 gunContainer.guns[i].init(soldier);

                 print(prefab.name);
             }
       }


        public virtual void changeGun(int num)
        {
            currentGun = gunContainer.guns[num];
            currentGunID = num;

            for (int i = 0; i < gunContainer.guns.Length; i++)
            {
                if (i == num)
                {
                    gunContainer.guns[i].equip(true);
                }
                else
                {
                    gunContainer.guns[i].equip(false);
                }
            }

            mgGun.curGunController = currentGun;
        }
    }
}
