/*
 * Records the rotation at Awake, local or world according to useLocal, and restores it whenever
 * the object is enabled or disabled.
 */
using Zalritor;
using UnityEngine;

public class ResetRotOnEnable : MonoBehaviour
{
    [SerializeField] private bool useLocal = true;

    Quaternion origRot;

    void Awake()
    {
        // useLocal is read again on restore, so changing it later applies the stored rotation in
        // the other space.
        origRot = useLocal ? transform.localRotation : transform.rotation;
    }

    private void OnEnable()
    {
        if (useLocal) transform.localRotation = origRot;
        else transform.rotation = origRot;
    }

    private void OnDisable()
    {
        if (useLocal) transform.localRotation = origRot;
        else transform.rotation = origRot;
    }
}
