/*
 * Applies scaleWhileEnabled to Time.timeScale while the component is enabled, and restores the
 * scale recorded in Awake when it is disabled.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
    public class TimeScale : MonoBehaviour
    {
        public float scaleWhileEnabled = 1f;
        private float origScale;

        private void Awake()
        {
            origScale = Time.timeScale;
        }

        private void OnEnable()
        {
            StartCoroutine(OnEndOfFirstFrame());
        }

        IEnumerator OnEndOfFirstFrame()
        {
            // Waiting for the end of the frame keeps the current frame on the old scale.
            yield return new WaitForEndOfFrame();

            Time.timeScale = scaleWhileEnabled;
        }

        private void OnDisable()
        {
            Time.timeScale = origScale;
        }
    }
}
