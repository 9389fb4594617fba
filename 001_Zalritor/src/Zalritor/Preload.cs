/*
 * Runs the startup scene's intro and then loads the next scene in the build order. Awake
 * optionally checks the page URL on web builds, sets the last quality level, clears any progress
 * text, and, only in the scene named "Preload", hides the background and logo before starting
 * StartAnim. StartAnim changes Time.timeScale several times. Because WaitForSeconds counts scaled
 * time, its waits do not match real seconds, and the coroutine always restores a scale of 1 before
 * the scene switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor
{
    class Preload : MonoBehaviour
    {
        static bool sitelockEnabled = false;
        public bool runAutomatically = false;
        public float timeScale = 3.5f;
        Game g;
        [HideInInspector]
        public Text progText;
        public string preloadLevelName = "";
        public GameObject bgImg;
        public GameObject logoIntro;
        bool showingLogoIntro;
        float percLoaded;
        [HideInInspector]
        public bool readyToRun = false;

        /// <summary>
        /// Matches case-insensitively by substring, so an allowed entry found anywhere in the URL
        /// passes; an empty allowedDomains list rejects every URL.
        /// </summary>
        bool allowedURL(string url)
        {
            foreach (string allowedDomain in GameData.s.settings.allowedDomains)
            {
                if(url.ToLower().Contains(allowedDomain.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        void Awake()
        {
            g = Game.s;
            // The editor and the TEST version always skip the URL check, whatever the static flag
            // held.
            if (Application.isEditor || Game.gameVersion=="TEST")
            {
                sitelockEnabled = false;
            }
          // The check runs only when the flag is still set and the build is a web build; on
          // failure it opens a fixed page, asks the app to quit and skips the rest of Awake.
          if(sitelockEnabled){ 
                print("Application.absoluteURL="+Application.absoluteURL);
            if(Game.isWebBuild)
            if (!allowedURL(Application.absoluteURL))
            {
                Application.OpenURL("https://crazygames.com");
                Application.Quit();
                return;
            }
            }
            // Picks the last entry in the project's quality list.
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);


            // High


            if (GameObject.Find("Text_LoadProg"))
            {

                progText = GameObject.Find("Text_LoadProg").GetComponent<Text>();
                progText.text = "";

            }


            if (Application.loadedLevelName == "Preload")
            {
                showingLogoIntro = true;
                if (bgImg)
                    bgImg.SetActive(false);
                if (logoIntro)
                    logoIntro.SetActive(false);

            }
            else
            {

                showingLogoIntro = false;
            }

            if (Application.loadedLevelName == "Preload")
            {
                StartCoroutine(StartAnim());
            }


        }



        /// <summary>
        /// With the camera's "prelogo" child present, time runs at 0.01, so the 0.03 s wait lasts
        /// about 3 real seconds while Sunlight stays off.
        /// </summary>
        IEnumerator StartAnim()
        {
            if (Camera.main.transform.Find("prelogo"))
            {

                Time.timeScale = 0.01f;
                GameObject.Find("Sunlight").GetComponent<Light>().enabled = false;
                yield return new WaitForSeconds(0.03f);
                GameObject.Find("Sunlight").GetComponent<Light>().enabled = true;
                Camera.main.transform.Find("prelogo").gameObject.active = false;


            }
               // At the default scale of 3.5, each 0.1 s poll takes about 0.03 real seconds, and
               // the 6 s logo hold lasts about 1.7 real seconds.
               Time.timeScale = timeScale;
            // Waits on a flag from a sibling mgMarsCamOrbit component, which must be on this same
            // object or GetComponent returns null.
            while (!GetComponent<mgMarsCamOrbit>().readyForLogo)
            {
                yield return new WaitForSeconds(0.1f);

            }

            logoIntro.SetActive(true);
            yield return new WaitForSeconds(6f);
            Time.timeScale = 1;
            showingLogoIntro = false;
            if (bgImg)
                bgImg.SetActive(true);
 
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);


        }
    }
}
