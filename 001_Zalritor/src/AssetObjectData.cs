/*
 * On Start, instantiates each addressable in _references through AssetReferenceLoader and collects
 * the resulting instances in _completedObj.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections;
using System.Collections.Generic;

public class AssetObjectData : MonoBehaviour
{
    [SerializeField]
    private List<AssetReference> _references = new List<AssetReference>();

    [SerializeField]
    private List<GameObject> _completedObj = new List<GameObject>();

    void Start()
    {
        StartCoroutine(LoadAndWaitUntilComplete());
    }

    IEnumerator LoadAndWaitUntilComplete()
    {
        //Add '_references' for prefabs and assets
        Debug.Log("_references" + _references);
        // T is inferred as GameObject from _completedObj, so each instance is added as a
        // GameObject.
        yield return AssetReferenceLoader.CreateAssetsAddToList(_references, _completedObj);
    }
}
