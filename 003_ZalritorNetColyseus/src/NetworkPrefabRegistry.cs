using System;
using UnityEngine;

namespace Zalritor.Net.Colyseus
{
    /// <summary>
    /// Asset that maps the <c>(prefabName, prefab)</c> pairs used when
    /// spawning networked objects by name.
    /// </summary>
    [CreateAssetMenu(fileName = "NetworkPrefabRegistry",
                     menuName = "Zalritor/Net/NetworkPrefabRegistry")]
    public class NetworkPrefabRegistry : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            /// <summary>
            /// Name the app spawns the prefab with.
            /// </summary>
            public string name;

            /// <summary>Source prefab for this entry.</summary>
            public GameObject prefab;
        }

        [SerializeField] private Entry[] _entries = Array.Empty<Entry>();

        /// <summary>
        /// Resolve <paramref name="prefabName"/> to its source GameObject.
        /// Returns null and logs a warning if no entry matches.
        /// </summary>
        public GameObject Resolve(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;
            for (int i = 0; i < _entries.Length; i++)
            {
                var e = _entries[i];
                if (e != null && e.name == prefabName) return e.prefab;
            }
            Debug.LogWarning($"[{nameof(NetworkPrefabRegistry)}] no entry for " +
                $"'{prefabName}'. Add one in the registry asset.");
            return null;
        }
    }
}
