/*
 * Holds a targetFramerate value, 60 by default; its Start method is empty.
 */
using UnityEngine;

public class EditorTargetFrameRate : MonoBehaviour {

    public int targetFramerate = 60;

    void Start()
    {

    }
}
