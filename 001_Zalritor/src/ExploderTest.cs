/*
 * Explodes this object through its own ExploderObject component, one second after the scene
 * starts.
 */
using Exploder;
using UnityEngine;

public class ExploderTest : MonoBehaviour
{

    private void Start()
    {
        Invoke("testExplode", 1f);
    }

    void testExplode()
    {
        ExploderObject eo = GetComponent<ExploderObject>();
        eo.ExplodeObject(eo.gameObject);
    }
}
