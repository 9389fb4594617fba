/*
 * Strips small colliders once at Awake: walks this transform and all its descendants depth-first
 * and destroys every collider whose world bounds diagonal is shorter than minSize (disabled colliders
 * report zero bounds and are kept).
 */
using UnityEngine;

public class RemoveColliders : MonoBehaviour
{
    public float minSize = 5;
    private float sqrMinSize;

    void Awake()
    {
        sqrMinSize = minSize * minSize;
        removeColliders(transform);
    }

    private void removeColliders(Transform parent)
    {

        Collider[] cols = parent.GetComponents<Collider>();

        foreach (Collider c in cols)
        {
            Bounds b = c.bounds;

            // size is the bounds diagonal, so with minSize 5 a 2x2x2 box (squared length 12, under
            // 25) is removed and a 3x3x3 box (27) stays.
            if (b.size != Vector3.zero && b.size.sqrMagnitude < sqrMinSize)
            {
                Destroy(c);
            }
          
        }

        foreach (Transform child in parent)
        {
            removeColliders(child); 
        }
    }
}
