/*
 * At Start, switches to fullscreen at the last entry of Screen.resolutions and reports it through
 * SplashUI when that exists.
 */
using UnityEngine;
using Zalritor;

public class ForceNativeScreenRes : MonoBehaviour 
{
	void Start () 
	{
        var resolutions = Screen.resolutions;
        // An empty list leaves the resolution untouched.
        if (resolutions.Length > 0)
        {
            Screen.SetResolution(resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height, true);
            if (SplashUI.s)
                SplashUI.s.showdbTxt("SetResolution: "+ resolutions[resolutions.Length - 1].width.ToString() 
                                        + ":" + resolutions[resolutions.Length - 1].height.ToString());
        }
    }
}
