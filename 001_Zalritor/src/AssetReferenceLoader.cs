/*
 * Instantiates addressable assets asynchronously and appends each result to a caller-supplied
 * list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class AssetReferenceLoader {
    /// <summary>
    /// The result is cast with "as", so an instance that is not a T is added as null.
    /// </summary>
    public static async Task CreateAssetAddToList<T>(AssetReference reference, List<T> completedObjs) where T : UnityEngine.Object {

        var newObj = await reference.InstantiateAsync().Task;
        completedObjs.Add(newObj as T);
    }

    /// <summary>
    /// Each instantiation is awaited before the next one starts, so the list keeps the order of
    /// references.
    /// </summary>
    public static async Task CreateAssetsAddToList<T>(List<AssetReference> references, List<T> completedObjs) where T : UnityEngine.Object {
        foreach (var item in references) {
            var newObj = await item.InstantiateAsync().Task;
            completedObjs.Add(newObj as T);
        }
    }

}
