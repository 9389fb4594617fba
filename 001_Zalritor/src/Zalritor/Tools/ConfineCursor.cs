/*
 * Confine keeps the cursor inside the game window and logs the resulting lock state.
 */
using UnityEngine;

namespace Zalritor.Tools
{
    public class ConfineCursor : MonoBehaviour
    {
        public void Confine(){
            Cursor.lockState = CursorLockMode.Confined;
            print("Cursor.lockState=" + Cursor.lockState );
        }
    }
}
