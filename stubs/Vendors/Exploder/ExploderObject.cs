// Stand-in for the Exploder asset (no fragments: exploding an object deactivates it and reports the explosion to the callback).
using UnityEngine;

namespace Exploder
{
    public enum ExplosionState { ExplosionStarted, ExplosionFinished }
    public delegate void OnExplosion(float timeMS, ExplosionState state);

    public partial class ExploderObject : MonoBehaviour
    {
        public float Force = 30f;
        public float Radius = 10f;

        public void ExplodeObject(GameObject obj, OnExplosion callback = null)
        {
            if (!obj) return;
            callback?.Invoke(0f, ExplosionState.ExplosionStarted);
            obj.SetActive(false);
            callback?.Invoke(0f, ExplosionState.ExplosionFinished);
        }
    }
}

namespace Exploder.Utils
{
    /// Publishes the ExploderObject on its own GameObject as the shared instance.
    public partial class ExploderSingleton : MonoBehaviour
    {
        public static ExploderObject ExploderInstance;
        void Awake() => ExploderInstance = GetComponent<ExploderObject>();
    }
}
