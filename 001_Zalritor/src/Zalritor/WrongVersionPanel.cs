/*
 * Shows a panel telling the player their version is outdated, sets the download button's label and
 * link target, and quits the app half a second after that button is clicked.
 */
using Zalritor.UI.LinksWebGL;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
  public class WrongVersionPanel : MonoBehaviour
  {
    public static WrongVersionPanel s;

    public GameObject panelObj;
    public Text infoTxt;
    public Button downloadBtn;
    public Link link;

    void Awake ()
    {
      s = this;

      downloadBtn.onClick.AddListener(() => {
        // The half-second delay lets the click finish before the app quits.
        Invoke("CloseApp", 0.5f);
      });
    }

    public void HandleWrongVersion(int thisVersion, int newestVersion, string fullGameURL)
    {
      panelObj.SetActive(true);
      infoTxt.text = "You are using version: " + thisVersion;
      Text buttonLabel = downloadBtn.GetComponentInChildren<Text>();
      if(buttonLabel) buttonLabel.text = "Download v" + newestVersion;
      // The link component receives the URL passed in, so the download target comes from the
      // caller.
      link.url = fullGameURL;
    }

    void CloseApp()
    {
      Application.Quit();
    }
  }
}
