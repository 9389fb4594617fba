/*
 * Once the game starts, spawns a pickup car at each child of the spawn container. Each car gets a
 * sequential network ID from 1 and goes into a shared list. Other code uses those IDs to put
 * players into cars or eject them, drops a vacant pickup car near a player, applies armour-scaled
 * damage, or lists vacant cars near a point. A coroutine started after spawning walks the list
 * every three seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor
{
    public class CarManager : MonoBehaviour
    {
        public static CarManager s;

        [SerializeField]
        private GameObject carSpawnsObj;

        [NonSerialized]
        public List<PlayerEntity> cars = new List<PlayerEntity>();
        public GameObject[] carPrefabs;

        /// <summary>
        /// Next network ID to hand out; reset to 1 on each init and bumped after every spawned car.
        /// </summary>
        private int cCarNetID;

        private void Awake()
        {
            s = this;
            // GameManager.s must already be set when this runs, or this throws before init is
            // hooked up.
            GameManager.s.OnGameStarted.AddListener(init);
        }

        private void init()
        {
            if (carPrefabs.Length == 0)
            {
                return;
            }

            if (!carSpawnsObj)
            {
                return;
            }

            // A fresh list means cars from an earlier init drop out of lookups, while their
            // objects stay in the scene.
            cars = new List<PlayerEntity>();

            cCarNetID = 1;
            
            //For each child in the CarSpawnsObj, populate a car
            var spawnObjects = carSpawnsObj.GetAllChildren();
            foreach (var spawnObj in spawnObjects)
            {
                // Index 0, so every spawn point gets the first prefab.
                var newCar = Instantiate(carPrefabs[0], spawnObj.transform.position, spawnObj.transform.rotation);
                
                // IDs follow child order: with three spawn children the cars get 1, 2 and 3.
                newCar.GetComponent<PlayerEntity>().netID = cCarNetID;
                
                var newMgCar = newCar.GetComponent<mgCar>();
                newMgCar.isPickUp = true;
                newMgCar.init();
                newMgCar.isBuilt = true;

                //Override spawnTF!
                var spawnTF = new GameObject().transform;
                spawnTF.position = spawnObj.transform.position;
                spawnTF.rotation = spawnObj.transform.rotation;
                // The spawn pose is held by a separate, unparented transform copied from the spawn
                // point at creation.
                newCar.GetComponent<PlayerEntity>().spawnTF = spawnTF;

                cars.Add(newCar.GetComponent<PlayerEntity>());
                cCarNetID++;
            }

            // Started after the list is filled; with no spawn children the loop sees an empty list
            // and ends at once.
            StartCoroutine(carJanitor());
        }

        //for now, handles checking if car is unoccupied and forcefully ejects
        private System.Collections.IEnumerator carJanitor()
        {
            while (cars.Count > 0)
            {
                foreach (var car in cars)
                {
                    // Cars with no player that are not pickups get an eject request with view ID 0
                    // and no explosion; exitPlayer decides whether anyone is inside.
                    if (car.player == null && !car.isPickUp)
                    {
                        exitPlayer(car.netID,0,false);
                    }
                }
                yield return new WaitForSeconds(3.0f);
            }
        }

        public void spawnCarNearPlayer(Player _player)
        {
            var spawnCar = getAvailableCar();

            if (spawnCar != null)
            {
                // Puts the car 30 units ahead of and 30 above the player; only the transform
                // moves, and nothing happens when no vacant pickup car exists.
                spawnCar.tf.position = _player.tf.position + _player.tf.forward * 30.0f + Vector3.up * 30.0f;
            }
            return;
        }

        public PlayerEntity getAvailableCar()
        {
            // Returns the first match in spawn order, so repeated calls keep picking the same car
            // until it is occupied.
            foreach(PlayerEntity _pe in cars)
            {
                if(_pe.player == null && _pe.isPickUp)
                {
                    return _pe;
                }    
            }

            return null;
        }

        public void causeDamage(PlayerEntity damagedCar, float dmg)
        {
            // The armour-adjusted amount is what gets applied and reported, with the car's current
            // position and velocity.
            dmg = Core.Math.DamageMath.ApplyArmor(dmg, damagedCar.armorCoef);
            damagedCar.addHealth(dmg, PlayerEntity.InjuryCause.None);
            Game.s.informDmg(dmg, damagedCar.tf.position, damagedCar.rb.linearVelocity);
        }

        public bool insertPlayer(int _carNetID, int _playerViewID)
        {
            var _player = Game.s.getPlayerWithPhotonID(_playerViewID);
            var _car = getCarByNetID(_carNetID);

            print("insertPlayer: " + _carNetID.ToString() + ":" + _playerViewID.ToString() + ":" + _car);

            // Taken when the car exists and is vacant; true tells the caller the insert went through.
            if (_car && !_car.hasPlayer && _car.player != _player)
            {
                print("Inserting player: " + _playerViewID.ToString() + " into Car: " + _carNetID.ToString());
                _car.insertPlayer(_player, false);

                return true;
            }
            else if (_car == null)
            {
                print("WARNING!  Player: " + _playerViewID.ToString() + " cannot enter car because the _carNetID:"+_carNetID.ToString() + " cannot be found!  (ABORT)");
            }
            else if (_car.player != null)
            {
                if (_car.player == _player)
                {
                    print("SUCCESS, Player: " + _playerViewID.ToString() + " already is in this car!");
                    return true;
                }
                else
                {
                    print("Player: " + _playerViewID.ToString() + " cannot enter car because it is already occupied by a DIFFERENT player!  (ABORT)");
                }
            }
            return false;
        }
        public bool exitPlayer(int _netID, int _viewID, bool carIsExploding)
        {
            var _player = Game.s.getPlayerWithPhotonID(_viewID);

            var _car = getCarByNetID(_netID);

            // Any occupied car is ejected, whichever view ID asked.
            if (_car != null && _car.hasPlayer)
            {
                print("Exiting player: " + _viewID.ToString() + " from Car: " + _netID.ToString());
                _car.ejectPlayer(carIsExploding);

                return true;
            }
            else if (_car == null)
            {
                print("WARNING!  Player: " + _viewID.ToString() + " cannot exit car because the _carNetID:" + _netID.ToString() + " cannot be found!  (ABORT)");
            }
            else if (_car.hasPlayer == false)
            {
                print("Player: " + _viewID.ToString() + " cannot exit car because it is already Vacant!  (ABORT)");
            }
            return false;
        }

        private mgCar getCarByNetID(int _carNetID)
        {
            // Each list entry is cast to mgCar as it is read; the first car with a matching ID
            // wins.
            foreach(mgCar _mgc in cars)
            {
                if(_mgc.netID == _carNetID)
                {
                    return _mgc;
                }
            }
            return null;
        }
        
        public List<PlayerEntity> getPickupCarsInRadius(float withinRadius = 0.0f, Vector3? fromPos = null)
        {
            var givenCars = new List<PlayerEntity>();
            
            foreach(var c in cars)
            {
                if (!c.hasPlayer)
                {
                    givenCars.Add(c);
                }
            }

            // A radius of 0 returns every vacant car and ignores fromPos; any other radius needs
            // fromPos.
            if (withinRadius == 0.0f) return givenCars;

            var carsInRadius = new List<PlayerEntity>();
            foreach (var c in givenCars)
            {
                // Inclusive test: a car exactly withinRadius away is kept, and a negative radius
                // keeps none.
                if ((c.tf.position - fromPos.Value).magnitude <= withinRadius)
                {
                    carsInRadius.Add(c);
                }
            }

            return carsInRadius;
        }
    }
}
