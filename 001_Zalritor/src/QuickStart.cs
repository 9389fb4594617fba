/*
 * Asks the shared Exploder instance to shatter this object as soon as it starts.
 */
using UnityEngine;

public class QuickStart : MonoBehaviour
{
    void Start()
    {
        Exploder.Utils.ExploderSingleton.ExploderInstance.ExplodeObject(gameObject);
    }
}
