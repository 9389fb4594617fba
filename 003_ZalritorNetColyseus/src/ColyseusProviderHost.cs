using UnityEngine;

namespace Zalritor.Net.Colyseus
{
    /// <summary>
    /// Scene object that disconnects <see cref="NetworkProvider.Current"/> on
    /// application quit.
    /// </summary>
    public class ColyseusProviderHost : MonoBehaviour
    {
        private void OnApplicationQuit()
        {
            try { NetworkProvider.Current?.Disconnect(); }
            catch { /* swallow — the provider is tearing down anyway */ }
        }
    }
}
