/*
 * Keeps or removes an object depending on the target publisher in GameData settings. Start checks
 * the exclude list first. If the include list is not empty, it then runs enableActions for a
 * listed publisher and removes the object for any other. With an empty include list, only the
 * exclude check applies. Removal runs destroyActions and then deactivates or destroys the object,
 * depending on disableType.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Zalritor
{
    public class SponsorExclusiveObj : MonoBehaviour
    {
        public DisableType disableType = DisableType.DeActivate;

        public UnityEvent enableActions;
        public UnityEvent destroyActions;

        [SerializeField]
        Publisher[] includeSponsors;

        [SerializeField]
        Publisher[] excludeSponsors;

        // Start is called before the first frame update
        void Start()
        {
            var pubId = GameData.s.settings.targetPublisher;
            foreach (var s in excludeSponsors) {    //see if we are in the EXCLUDE LIST
                if (s == pubId) {
                    // There is no break here, so a duplicate entry calls die again, and the
                    // include check below still runs.
                    die();
                }
            }

            if (includeSponsors.Length > 0) {   //check can be enabled stuff
                bool found = false;

                foreach (var s in includeSponsors) {    //see if we are in the INCLUDE LIST
                    if (s == pubId) {
                        found = true;
                        break;
                    }
                }

                if (found) {
                    doEnableActions();
                } else {
                    die();
                }
            }
        }

        void doEnableActions()
        {
            enableActions?.Invoke();
        }

        void die()
        {
            destroyActions?.Invoke();

            if (disableType == DisableType.DeActivate) {
                gameObject.SetActive(false);
            }
            if (disableType == DisableType.Destory) {
                Destroy(gameObject);
            }
        }
    }
}
