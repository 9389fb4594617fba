/*
 * Start and Update are empty, so this component changes nothing at runtime.
 */
using UnityEngine;

public class CursorData : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
    }
}
