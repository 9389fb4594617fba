/*
 * Placeholder component whose kill only prints a note to the console.
 */
using UnityEngine;
using Zalritor;



public class StreamBundle : MonoBehaviour
{
    public void kill()
    {
        print("TODO: Implement Stream Bundle!");
    }
}
