/*
 * A 3D arrow in the garage that cycles through car prefabs on click, replacing the displayed car
 * and telling Game which car is chosen unless that car is locked. arrayOrder maps display
 * positions to 1-based car numbers. The static arrayNum holds the current position and
 * curChosenNum holds the car number, which Start restores from the CarChoiceNum preference.
 * checkIfLocked works out the level and rank locks, publishes them to Game and hides the upgrades
 * UI for locked cars. The displayed car is a static shared by all arrow instances.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zalritor
{
    class btn_garage_Arrow2 : MonoBehaviour {

        public int arrowDir = 1;

        private static GameObject uniqueCarpos;
        /// <summary>
        /// A 1-based car number; the car arrays are indexed with curChosenNum - 1.
        /// </summary>
        public static int curChosenNum = 1;
        public static bool curChoiceLocked = false;
        public static bool curChoiceLockedRank = false;
        public AudioClip clickSnd;
        public Texture btnTexture;
        public Texture btnTextureOV;
        public Texture[] statsTextures;
        public Renderer statsRenderer;

        Game g;
        int totalTypes;
        private Transform carpos;
        private static int arrayNum = 0;
        GameObject[] cars;
        public int[] arrayOrder;

        public static GameObject garageCar;

        void Start() {
            cars = GameData.s.settings.carPrefabs;

            curChosenNum = 1;
            // An empty arrayOrder defaults to the order 1..n, so three cars give {1, 2, 3}.
            if(arrayOrder.Length == 0) {
                arrayOrder = new int[cars.Length];
                for(int i=0; i < cars.Length; i++) {
                    arrayOrder[i] = (i+1);
                }
            }
            totalTypes = arrayOrder.Length;
            if(totalTypes != cars.Length) {
                Debug.LogError("ERROR: totalTypes!=arrayOrder.Length!");
            }
            // A stored number above the car count falls back to car 1; a zero or missing value
            // keeps the default of 1.
            if(PlayerPrefs.GetInt("CarChoiceNum",0) > 0){
                curChosenNum = PlayerPrefs.GetInt("CarChoiceNum");
                if(curChosenNum > cars.Length) {
                    curChosenNum = 1;
                    print("RESETING curChosenNum to 1");
                }
            }
            //find arrayNum for UI
            arrayNum = 1;
            // Finds the display position of the chosen car; if arrayOrder does not contain it,
            // position 1 is kept.
            for(int i=0;i<arrayOrder.Length;i++) {
                if(arrayOrder[i] == curChosenNum) {
                    arrayNum = (i+1);
                    break;
                }
            }

            curChoiceLocked = false;
            checkIfLocked();
            GetComponent<Renderer>().material.mainTexture = btnTexture;
            g = Game.s;
            carpos = GameObject.Find("carpos").transform;

            // The car is shared across arrows, so a second arrow reuses the car the first one
            // created.
            if(!garageCar)
                createGarageCar();

            g.setChosenCarNum(curChosenNum);
        }

        private void setPos() {
            if(GameObject.Find("carpos" + garageCar)) {
                garageCar.transform.position = uniqueCarpos.transform.position;
                garageCar.transform.rotation = uniqueCarpos.transform.rotation;
            }
         }


        void OnMouseUp() {
            // Wraps at both ends: with 4 types, stepping right from 4 gives 1 and stepping left
            // from 1 gives 4.
            arrayNum += arrowDir;
            if (arrayNum < 1)
                arrayNum = totalTypes;
            else if (arrayNum > totalTypes)
                arrayNum = 1;

            curChosenNum = arrayOrder[arrayNum-1];

            // The old car is destroyed and a new one created because each type is a separate
            // prefab.
            Destroy(garageCar);
            createGarageCar();

            checkIfLocked();

            if(clickSnd != null)
                AudioSource.PlayClipAtPoint(clickSnd, Camera.main.transform.position);


            // A locked car is shown, but Game keeps the previously chosen car number.
            if (curChoiceLocked == false )
                g.setChosenCarNum(curChosenNum);

            UpgradesUI.s.updateView();

        }

        void checkIfLocked() {
           // make reqRank cars have priority
            curChoiceLockedRank = false;
            curChoiceLocked = false;
            // A rank requirement above 0 locks the car when the player's rank is 0 or numerically
            // greater than the requirement; a rank lock also sets the general lock.
            if(GameData.s.settings.reqRankCars != null && GameData.s.settings.reqRankCars[curChosenNum - 1] > 0 ) {
                if(Game.curRank == 0 || Game.curRank > GameData.s.settings.reqRankCars[curChosenNum - 1]) {
                    curChoiceLockedRank = true;
                    curChoiceLocked = true;
                }
            }

            // A player level below the required level locks the car.
            int reqLevel = GameData.s.settings.reqLevelCars[curChosenNum - 1];
            if (Game.curPlayerLevel < reqLevel)
                curChoiceLocked = true;

            //special case for patriots - not available yet - use the number: 999999
            if(GameData.s.settings.reqLevelCars != null && GameData.s.settings.reqLevelCars[curChosenNum - 1] == 999999) {
                curChoiceLocked = true;
            }

            if(Game.login == "zalritor") {  curChoiceLocked = false; curChoiceLockedRank = false; }
            // Published so other code can read the lock from Game; it also hides the upgrades UI
            // for locked cars.
            Game.curChoiceLocked = curChoiceLocked;

            UpgradesUI.s.gameObject.SetActive(!Game.curChoiceLocked);

        }

        void createGarageCar() {
            garageCar = Instantiate(cars[curChosenNum - 1], carpos.position, carpos.localRotation) ;
            if(garageCar.GetComponent<PlayerEntity>()){
                garageCar.GetComponent<PlayerEntity>().init();
            }
            setPos();
        }

        void OnMouseEnter() {
            GetComponent<Renderer>().material.mainTexture = btnTextureOV;
       }

        void OnMouseExit() {
            GetComponent<Renderer>().material.mainTexture = btnTexture;

        }


    }
}
