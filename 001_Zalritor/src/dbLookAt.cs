/*
 * Rotates this object every frame so that its forward axis points at lookAtTF.
 */
using UnityEngine;
/// <summary>
/// Bare-bone look at script.
/// </summary>
public class dbLookAt : MonoBehaviour
{
    public Transform lookAtTF;
    void Update()
    {
        transform.LookAt(lookAtTF);
    }
}
