// Stand-in for the Addressables package (AssetReference.InstantiateAsync over the Resources registrations).
using System;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public partial class AssetReference
    {
        public string m_AssetGUID;
        public AssetReference() { }
        public AssetReference(string key) { m_AssetGUID = key; }

        // Instantiates the asset registered under the key; the handle's task faults when no such asset exists.
        public AsyncOperationHandle<GameObject> InstantiateAsync()
        {
            var prefab = Resources.Load(m_AssetGUID) as GameObject;
            return new AsyncOperationHandle<GameObject>(prefab == null
                ? Task.FromException<GameObject>(new InvalidOperationException("InvalidKeyException: No Location found for Key=" + m_AssetGUID))
                : Task.FromResult(Object.Instantiate(prefab)));
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(Task<TObject> task) { Task = task; }
        public Task<TObject> Task { get; }
    }
}
