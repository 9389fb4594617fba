/*
 * Sets an object to a uniform reduced scale when it starts, grows it back toward 1 a fixed step
 * each frame, then removes the component and leaves the object at full size.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
    public class Wheel_Resize_CS : MonoBehaviour
    {
        //==========+==========+==========+==========+==========+==========+==========+==========+

        public float ScaleDown_Size = 0.5f;
        /// <summary>
        /// Scale added per frame, not per second; with 0.5 and 0.05 the object reaches 1 after ten
        /// frames.
        /// </summary>
        public float Return_Speed = 0.05f;

        //==========+==========+==========+==========+==========+==========+==========+==========+

        Transform thisTransform;
        float currentScale;

        //==========+==========+==========+==========+==========+==========+==========+==========+

        void Start()
        {
            thisTransform = transform;
            currentScale = ScaleDown_Size;
            thisTransform.localScale = Vector3.one * currentScale;
        }

        void Update()
        {
            // MoveTowards never overshoots and returns exactly 1 on the last step, so the equality
            // test below is met.
            currentScale = Mathf.MoveTowards(currentScale, 1, Return_Speed);
            thisTransform.localScale = Vector3.one * currentScale;

            if (currentScale == 1)
            {
                // Only this component is removed; the object and its final scale of 1 remain.
                Destroy(this);
            }
        }

        void Pause(bool isPaused)
        {
            // A disabled component gets no Update calls, so growth halts at the current scale
            // until unpaused.
            enabled = !isPaused;
        }
    }
}
