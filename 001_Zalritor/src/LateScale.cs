/*
 * Forces a uniform local scale of mag after the frame's Update calls.
 */
using UnityEngine;

public class LateScale : MonoBehaviour
{
    public float mag = 0.1f;

    private void LateUpdate()
    {
        transform.localScale = Vector3.one * mag;
    }
}
