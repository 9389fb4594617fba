using UnityEngine;
using System.Runtime.InteropServices;

namespace Zalritor.UI.LinksWebGL
{
    /// <summary>
    /// Click on <see cref="url"/> text to redirect to a webpage. Runs on WebGL.
    /// </summary>
    public class Link : MonoBehaviour
    {
        [DllImport("__Internal")]
        static extern void openWindow(string url);
        public string url;

        public void OpenLinkJSPlugin()
        {
            print("OpenLinkJSPlugin: " + url);
            Application.OpenURL(url);
        }
    }
}
