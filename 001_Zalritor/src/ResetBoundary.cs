/*
 * Any collider entering this trigger moves its whole root object to resetPos.
 */
using UnityEngine;

public class ResetBoundary : MonoBehaviour {

    public Transform resetPos;

    private void OnTriggerEnter(Collider col)
    {
        col.transform.root.position = resetPos.position;
    }
}
