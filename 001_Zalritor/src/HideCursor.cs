/*
 * Locks the cursor to the centre of the game view and hides it at Start.
 */
using UnityEngine;

public class HideCursor : MonoBehaviour
{
    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
