/*
 * Empty component with no behaviour; adding it to an object changes nothing.
 */
using UnityEngine;
using Zalritor;
using UnityEngine.UI;


namespace Zalritor
{
    public class ShowAd : MonoBehaviour
    {
    }
}
