using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
  public class uiColorBtn : MonoBehaviour
  {
    // set by garage when it's the transform attached to player
    public int colorID;

    Button btn;

    bool inited = false;

    void Start ()
    {
      this.btn = GetComponent<Button>();
      btn.onClick.AddListener(clicked);
    }

    void Update ()
    {
      if (!inited) init ();
    }

    void init ()
    {
      inited = true;
    }

    // paints the garage car in this button's colour
    void clicked ()
    {
      foreach (Renderer r in btn_garage_Arrow2.garageCar.GetComponentsInChildren<Renderer>())
        r.material.color = btn.image.color;
    }
  }
}
