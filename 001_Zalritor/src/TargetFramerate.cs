/*
 * Sets the application's target frame rate once at Start.
 */
using UnityEngine;

public class TargetFramerate : MonoBehaviour
{
    public int targetFramerate = 60;

    void Start()
    {
        Application.targetFrameRate = targetFramerate;
    }
}
