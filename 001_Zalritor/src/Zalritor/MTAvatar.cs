/*
 * Builds and edits a toon avatar from a pipe-separated config string of the form
 * "type|block|element|block|element...". Awake sorts every CharacterElement into a static map from
 * character type to block to a list of variants. createCharacter turns on the matching rig under a
 * prefab set, enables one child per block with its named material, then calls PrepareConfig to
 * rebuild currentConfiguration from the same string. The on-screen editor steps through that map,
 * writes the result back with GetConfig, saves it to PlayerPrefs under prefName and rebuilds. In
 * play levels, Start waits for the car's player, then builds a random look for bots or waits for
 * avatarConfig for others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {

    public class MTAvatar : MonoBehaviour {

        public bool isEditor = true;
        public bool isDataLocal = false;

        public GameObject allFabs;
        public Texture bgPanel;


        /// <summary>
        /// Written by GenChangeCharacter; the rig that is shown comes from the config string
        /// instead.
        /// </summary>
        string characterType = "male";

        /// <summary>
        /// Instantiated on the first createCharacter call and reused for every later rebuild.
        /// </summary>
        GameObject allFabsObj;
        /// <summary>
        /// Filled from the prefab set's MaterialPack; getMaterialNamed searches it by exact name.
        /// </summary>
        Material[] _materials;

        public static string prefName = "MotorToonsAvatar";

        bool newCharacterRequested = true;
        
        bool firstCharacter = true;


        /// <summary>
        /// Maps each block name (eyes, face, hair...) to its chosen element; GetConfig writes the
        /// pairs in the dictionary's enumeration order.
        /// </summary>
        Dictionary<string, CharacterElement> currentConfiguration = new Dictionary<string, CharacterElement>();

        public bool avatarEnabled = true;


        [HeaderAttribute("Ignore In Inspector")]
        public string avatarConfig="";



        // First key is the character category (male/female)
        // Second key is element category
        // List contains CharacterElements of that category.  Includes instances that are turned off.  IE: Undefined
        static Dictionary<string, Dictionary<string, List<CharacterElement>>> sortedElements;
        /// <summary>
        /// Static like sortedElements, so it is shared by all avatars and reset by each Awake; its
        /// order is the cycling order used by GenChangeCharacter.
        /// </summary>
        static List<string> availableCharacters = new List<string>();
        GameObject character;



        bool usingLatestConfig;

        const float fadeLength = 0.6f;
        const int typeWidth = 80;
        const int buttonWidth = 20;

        mgCar car;
        Game g;
        string currentCharacter;      // Name of in currently displayed rig - GetComponentInChildren(male)|(female)

        #region Built in callbacks
        void Awake() {
            g = Game.s;
            avatarConfig = "";
            // Put all the elements in dictionaries to make randomizing and changing them easy
            availableCharacters.Clear();
            // Seeded with male and female first so they keep indices 0 and 1; any other type found
            // below is appended after them.
            availableCharacters.Add("male");
            availableCharacters.Add("female");

            // Initialize Element Holder
            CharacterElementHolder elements = new CharacterElementHolder();
            // Rebuilt on every Awake, so the most recent avatar to wake sets the map used by all
            // instances.
            sortedElements = new Dictionary<string, Dictionary<string, List<CharacterElement>>>();

            foreach (CharacterElement element in elements.content) {

                // Prepare the codenames
                string[] parsedBundleName = element.bundleName.Split('_');      // Split the type of character from the block it belongs to


                string characterType = parsedBundleName[0];                     // "male" or "female"
                // Example: a bundleName of "male_hair-1" gives type "male" and block "hair", so
                // every hair variant shares one list.
                string blockName = parsedBundleName[1].Split('-')[0]; 			// Removes digits in block name

                // Sort elements
                if (!availableCharacters.Contains(characterType))
                    availableCharacters.Add(characterType);

                if (!sortedElements.ContainsKey(characterType))      // If a key for the character doesn't exist, create it.
                    sortedElements.Add(characterType, new Dictionary<string, List<CharacterElement>>());

                if (!sortedElements[characterType].ContainsKey(blockName))           // If a key for the block doesn't exist, create it.
                    sortedElements[characterType].Add(blockName, new List<CharacterElement>());

                // Lists keep the holder's order, which is the order the editor buttons step
                // through.
                sortedElements[characterType][blockName].Add(element);          // Add element to said block
            }

            // Load Created Character in Garage
            if (Game.s.isInGarage) {
                // In the garage the saved look is shown at once, or a random one that
                // getLocalAvatarConfig saves first.
                avatarConfig = getLocalAvatarConfig();
                createCharacter(avatarConfig);
            }
        }

        // Use this for initialization
        IEnumerator Start () {
            // Nothing is built here outside play levels; in the garage, Awake has already built
            // the avatar.
            if (!avatarEnabled || (!g.isPlayLevel)) {
                yield break;
            }
            if (avatarEnabled && Game.isSinglePlayer) {
                avatarConfig = getLocalAvatarConfig();
            }
            car = (mgCar)GetComponentInParent(typeof(mgCar));

            // Waits a frame at a time, because the bot check below needs the player.
            while (car.player == null) {
                yield return null;
            }

            

            // In editor mode the avatar is left unbuilt.
            if (isEditor) yield break;

            if (car.player.isBot) {
                createCharacter(getRndAvatarConfig());
                yield break;
            }

            // Polls every half second until other code fills avatarConfig; while it stays empty
            // the coroutine keeps waiting.
            while (avatarConfig.Length == 0) {
                yield return new WaitForSeconds(0.5f);
            }
            createCharacter(avatarConfig);
            
        }

        #endregion

        #region Create/Config Character

        /// <summary>
        /// The first field must name a child of the prefab set, and each element name needs a
        /// second '_'-separated part naming a child of that rig.
        /// </summary>
        public void createCharacter (string config) {
            // Saves the config for the local player; in the garage the || short-circuits, so car
            // is not read.
            if (g.isInGarage || car.player.isClient) {
                PlayerPrefs.SetString(prefName, config);
            }

            if (allFabsObj == null) {
                allFabsObj = Instantiate( allFabs );
            }

            // Reparented and reset on every call so the rig sits exactly on this object.
            allFabsObj.transform.parent = transform;
            allFabsObj.transform.localPosition = Vector3.zero;
            allFabsObj.transform.localRotation = Quaternion.identity;
            allFabsObj.transform.localScale = new Vector3( 1, 1, 1);

            _materials = allFabsObj.GetComponent<MaterialPack>().materials;

            string[] parsedConfigurations = config.Split('|'); // First is the character name, followed by pair of {category, elementName}

            string character = parsedConfigurations[0]; // Character type

            // Hides the previous rig so that switching type leaves only one visible.
            if (this.character != null) {
                this.character.SetActive(false);
            }
            this.character = allFabsObj.transform.Find(character).gameObject;
            this.character.SetActive(true);

            // Disable all objects
            for (int i = 0; i < this.character.transform.childCount; i++) {
                // Every part starts hidden, and only the parts named in the config are switched
                // back on, so parts missing from it stay off.
                GameObject child = this.character.transform.GetChild(i).gameObject;
                child.SetActive(false);
            }

            // Apply materials
            for (int i = 1; i < parsedConfigurations.Length; i++) {
                // The inner i++ consumes the block name and the loop's i++ steps past the element,
                // so each pass reads one pair; for "male|eyes|male_eyes_blue", index 1 gives
                // "eyes" and index 2 the element.
                string block = parsedConfigurations[i++];
                string elementName = parsedConfigurations[i]; // Shortend name in String format

                // Shoe entries stay in the config and in currentConfiguration, but their child
                // object stays disabled.
                if (block == "shoes") {
                    // We are clothed in every part of our body, thus Shoes is no longer a default character model.
                    continue;
                }

                string[] codeNameSplit = elementName.Split('_');

                // Example: "male_hair-1_blond" enables the child named "hair-1", while the full
                // name selects the material "male_hair-1_blond".
                GameObject go = this.character.transform.Find(codeNameSplit[1]).gameObject;   // Parse gameObject name. Find it.
                go.SetActive(true);                                             // An object is in use, so enable it.
                go.GetComponent<Renderer>().material = getMaterialNamed(elementName);             // Apply the material
            }


            // Keeps currentConfiguration in step with the displayed look, so editor steps start
            // from it.
            PrepareConfig(config);
        }

        /// <summary>
        /// Returns the first material whose name matches exactly, or null when none does.
        /// </summary>
        Material getMaterialNamed(string matName) {
            foreach (Material mat in _materials) {
                if (mat.name == matName)
                    return mat;
            }
            return null;
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// When nothing is saved, a random config is generated and stored, so later calls return
        /// the same look.
        /// </summary>
        public string getLocalAvatarConfig() {
            if (PlayerPrefs.GetString(prefName).Length == 0) {
                print("GET RANDOM!");
                string randomConfig = getRndAvatarConfig();
                PlayerPrefs.SetString(prefName, randomConfig);
                return randomConfig;
            } else {
                return PlayerPrefs.GetString(prefName);
            }
        }


        /// <summary>
        /// The integer Random.Range excludes its upper bound, so one of cases 1 to 8 is chosen;
        /// each is a complete fixed config covering every block.
        /// </summary>
        public static string getRndAvatarConfig () {
            switch (Random.Range(1, 9)) {
                case 1:
                    return "male|eyes|male_eyes_blue|face|male_face-2|hair|male_hair-1_blond|pants|male_pants-1_green|shoes|male_shoes-1_black|top|male_top-2_orange";
                case 2:
                    return "male|eyes|male_eyes_brown|face|male_face-1|hair|male_hair-1_orange|pants|male_pants-2_blue|shoes|male_shoes-1_black|top|male_top-1_blue";
                case 3:
                    return "male|eyes|male_eyes_green|face|male_face-1|hair|male_hair-2_blond|pants|male_pants-2_purple|shoes|male_shoes-2_red|top|male_top-1_pink";
                case 4:
                    return "male|eyes|male_eyes_green|face|male_face-2|hair|male_hair-1_blond|pants|male_pants-1_blue|shoes|male_shoes-1_black|top|male_top-2_gray";
                case 5:
                    return "female|eyes|female_eyes_green|face|female_face-1|hair|female_hair-1_brown|pants|female_pants-1_dark|shoes|female_shoes-1_blue|top|female_top-1_blue";
                case 6:
                    return "female|eyes|female_eyes_green|face|female_face-2|hair|female_hair-2_cyan|pants|female_pants-2_orange|shoes|female_shoes-2_yellow|top|female_top-2_orange";
                case 7:
                    return "female|eyes|female_eyes_brown|face|female_face-2|hair|female_hair-1_brown|pants|female_pants-1_green|shoes|female_shoes-1_yellow|top|female_top-1_pink";
                case 8:
                    return "female|eyes|female_eyes_brown|face|female_face-1|hair|female_hair-1_red|pants|female_pants-2_black|shoes|female_shoes-2_blue|top|female_top-2_green";
                default:
                    return "";
            }
        }

        #endregion


        #region For Game GUI

        void OnGUI() {
            // The editor panel is drawn only outside play levels.
            if (g.isPlayLevel) return;

            // The panel is 128 by 500 pixels, 60 pixels down, with its left edge two typeWidths
            // (160 pixels) in from the right edge.
            GUILayout.BeginArea(new Rect(Screen.width - typeWidth - typeWidth, 60, 128, 500));
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("<", GUILayout.Width(buttonWidth))) {
                    ChangeCharacter(false);
            }
            GUILayout.Box("Character", GUILayout.Width(typeWidth));
            if (GUILayout.Button(">", GUILayout.Width(buttonWidth))) {
                    ChangeCharacter(true);
            }

            GUILayout.EndHorizontal();

            // Shoes get no row, which matches their being skipped when the avatar is built.
            AddCategory("face", "Head", null);
            AddCategory("eyes", "Eyes", null);
            AddCategory("hair", "Hair", null);
            AddCategory("top", "Shirt", "item_shirt");
            AddCategory("pants", "Pants", "item_pants");
            GUILayout.EndArea();
        }

        /// <summary>
        /// Draws one row: a previous button, a label and a next button for the category.
        /// </summary>
        void AddCategory(string category, string displayName, string anim) {
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("<", GUILayout.Width(buttonWidth))) {
                
                    ChangeElement(category, false, anim);
                
            }
            GUILayout.Box(displayName, GUILayout.Width(typeWidth));
            if (GUILayout.Button(">", GUILayout.Width(buttonWidth))) {
                    ChangeElement(category, true, anim);
            }

            GUILayout.EndHorizontal();
        }

        #endregion

        #region In Game Avatar Editor Control Methods

        /// <summary>
        /// Steps to the neighbouring type with every block randomized, saves the result and
        /// rebuilds the avatar.
        /// </summary>
        void ChangeCharacter(bool next) {
            GenChangeCharacter(next);
            PlayerPrefs.SetString(prefName, GetConfig());
            usingLatestConfig = false;
            newCharacterRequested = true;
            createCharacter( GetConfig());
        }

        /// <summary>
        /// createCharacter reparses the saved string, so both the displayed look and
        /// currentConfiguration come from GetConfig's output.
        /// </summary>
        void ChangeElement(string catagory, bool next, string anim) {
            GenChangeElement(catagory, next);
            PlayerPrefs.SetString(prefName, GetConfig());
            usingLatestConfig = false;
            createCharacter(GetConfig());
        }

        #endregion

        #region Character Gen Methods

        /// <summary>
        /// Lowercases the string and reads pairs the same way createCharacter does. An element name
        /// not found in its block throws "Element not found", an unknown type or block makes the
        /// dictionary lookup throw, and a repeated block makes Add throw.
        /// </summary>
        public void PrepareConfig (string config) {
            config = config.ToLower();
            string[] parsedConfigurations = config.Split('|'); // First is the character name, followed by pair of {category, elementName}

            currentCharacter = parsedConfigurations[0];     // male|eyes|male_eyes_blue|face|male_face-1...
            currentConfiguration = new Dictionary<string, CharacterElement>();

            for (int i = 1; i < parsedConfigurations.Length; i++) {
                string block = parsedConfigurations[i++];
                string elementName = parsedConfigurations[i];                                  // Shortend name in String format
                CharacterElement element = null;
                // Searches the block's list for the element by name.
                foreach (CharacterElement e in sortedElements[currentCharacter][block]) {
                    if (e.name == elementName) {
                        element = e;
                        break;
                    }
                }
                if (element == null) {
                    throw new System.Exception("Element not found: " + elementName);
                }
                currentConfiguration.Add(block, element);

            }
        }

        /// <summary>
        /// Inverse of PrepareConfig: type "male" with eyes set to male_eyes_blue gives
        /// "male|eyes|male_eyes_blue".
        /// </summary>
        public string GetConfig () {
		    string config = currentCharacter;      
            foreach (KeyValuePair<string, CharacterElement> pair in currentConfiguration) {
                config += "|" + pair.Key +  "|" + pair.Value.name; // Append the category and element name from currentConfiguration
            }
            return config;
	    }

        #endregion

        #region The New Gen ~Magic~ Methods

        public void GenChangeCharacter (bool next) {
            string newCharacter = null;

            // Example: with [male, female] and the current type female, next wraps to male, and
            // previous from male wraps to female.
            for (int i = 0; i < availableCharacters.Count; i++) {     // Find the current character
			    if (availableCharacters[i] == currentCharacter) {
                    if (next) {
                        newCharacter = i < availableCharacters.Count- 1 ? availableCharacters[i+1] : availableCharacters[0];
                    } else {
                        newCharacter = i > 0 ?  availableCharacters[i -1] : availableCharacters[availableCharacters.Count - 1];
                    }
                    
                    break;
                }
		    }
            characterType = newCharacter;
            // Replaces every block choice with a random variant of the new type.
            PrepareRandomConfig(characterType);
        }

        /// <summary>
        /// Moves one block to its neighbouring variant and writes the result only to
        /// currentConfiguration; callers rebuild afterwards.
        /// </summary>
        public void GenChangeElement (string catagory, bool next) {
            List<CharacterElement> charactersInCategory = sortedElements[currentCharacter][catagory]; // A List containing all the elements of that character type and block
            CharacterElement newElement = null;
            for (int i = 0; i < charactersInCategory.Count; i++) {      // Find the current 
			    // Example with three variants and the current one at index 2: next gives index 0,
			    // and previous from index 0 gives index 2.
			    if (charactersInCategory[i] == currentConfiguration[catagory]) {
                    if (next) {
                        newElement = i < charactersInCategory.Count - 1 ? charactersInCategory[i+1] : charactersInCategory[0];
                    } else {
                        newElement = i > 0 ? charactersInCategory[i -1] : charactersInCategory[charactersInCategory.Count- 1];
                    }
                    
                    break;
                }
		    }

            currentConfiguration[catagory] = newElement;
        }

        /// <summary>
        /// Chooses a type uniformly, since the integer Range excludes Count.
        /// </summary>
        public void PrepareRandomConfig( ) {
            PrepareRandomConfig(availableCharacters[Random.Range(0, availableCharacters.Count)]);
        }

        /// <summary>
        /// Clears the current choices and picks one uniformly random variant for each block the
        /// type has, shoes included.
        /// </summary>
        public void PrepareRandomConfig(string _characterType) {
            print("_characterType=" + _characterType);
            currentConfiguration.Clear();
            currentCharacter = _characterType;
            print("currentCharacter=" + currentCharacter);
            print("sortedElements=" + sortedElements.ToStringFull());
            foreach (KeyValuePair<string, List<CharacterElement>> pair in sortedElements[currentCharacter]) {
                currentConfiguration.Add(pair.Key, pair.Value[Random.Range( 0, pair.Value.Count )]);
            }
        }

        /// <summary>
        /// Uses the same wraparound step as GenChangeElement and also changes only
        /// currentConfiguration.
        /// </summary>
        public void ChangeElement (string catagory, bool next) {
            List<CharacterElement> charactersInCategory = sortedElements[currentCharacter][catagory]; // A List containing all the elements of that character type and block
            CharacterElement newElement = null;
            for (int i = 0; i < charactersInCategory.Count; i++) {      // Find the current 
			    if (charactersInCategory[i] == currentConfiguration[catagory]) {
                    if (next) {
                        newElement = i < charactersInCategory.Count - 1 ? charactersInCategory[i+1] : charactersInCategory[0];
                    } else {
                        newElement = i > 0 ? charactersInCategory[i -1] : charactersInCategory[charactersInCategory.Count- 1];
                    }
                    
                    break;
                }
		    }

            currentConfiguration[catagory] = newElement;
        }

        #endregion
    }
}
