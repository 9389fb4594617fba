/*
 * Activates two inspector-assigned lists of GameObjects at different lifecycle points: the first
 * list in Awake, the second in Start, after this object's own Awake.
 */
using UnityEngine;

public class ActivateOnStart : MonoBehaviour
{
    [SerializeField] GameObject[] activateOnAwakeObjs;
    [SerializeField] GameObject[] activateOnStartObjs;

    void Awake()
    {
        foreach (GameObject activateOnAwakeObj in activateOnAwakeObjs)
            activateOnAwakeObj.SetActive(true);
    }

    void Start() 
    {
        foreach (GameObject activateOnStartObj in activateOnStartObjs)
            activateOnStartObj.SetActive(true);
    }
}
