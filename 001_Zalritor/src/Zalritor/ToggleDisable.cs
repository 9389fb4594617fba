/*
 * Switches a set of components on or off and sets a set of objects active or inactive together.
 * This happens when a key, or a two-key combination, is pressed during play while chat is not
 * focused. After each toggle, input is ignored until one of the keys is released, so holding the
 * keys down flips the state only once.
 */
using UnityEngine;

namespace Zalritor
{
    public class ToggleDisable : MonoBehaviour {

        private bool _isEnabled = true;

        /// <summary>
        /// Setting this applies the value to every listed component and object and logs an error
        /// for each null entry.
        /// </summary>
        private bool isEnabled {
            get { return _isEnabled; }
            set {
                _isEnabled = value;
                if (comps != null) {
                    foreach (MonoBehaviour comp in comps) {
                        if (comp) {
                            comp.enabled = _isEnabled;
                        } else {
                            Debug.LogError (gameObject.name + " ToggleDisable:MonoBehaviour is missing");
                        }
                    }
                }
                if (objs != null) {
                    foreach (GameObject obj in objs) {
                        if (obj) {
                            obj.SetActive (_isEnabled);
                        } else {
                            Debug.LogError (gameObject.name + " ToggleDisable:GameObject is missing");
                        }
                    }
                }
            }
        }

        public KeyCode keyPressA;
        public KeyCode keyPressB;
        public MonoBehaviour[] comps;
        public GameObject[] objs;
        private string prefName;
        private bool waitForReleaseInput;

        void Update () {
            if (!Game.s.isPlayLevel) { return; }

            if (waitForReleaseInput) {
                // A keyPressB of None (0) means a single-key binding; releasing either key ends
                // the wait.
                if (Input.GetKeyUp (keyPressA) || (keyPressB != 0 && Input.GetKeyUp (keyPressB))) {
                    waitForReleaseInput = false;
                } else {
                    return;
                }
            }
            if (!Game.s.isChatFocused) {
                if (Input.GetKey (keyPressA)) {
                    // When a second key is set, both must be held; A and B together toggle, A
                    // alone does nothing.
                    if (keyPressB == 0 || (Input.GetKey (keyPressB))) {
                        isEnabled = !isEnabled;
                        waitForReleaseInput = true;
                    }
                }
            }
        }
    }
}
