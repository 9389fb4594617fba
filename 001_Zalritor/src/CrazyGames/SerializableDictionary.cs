/*
 * Holds a settings dictionary as a serializable list of string key/value pairs.
 */
using System.Collections.Generic;

namespace CrazyGames
{
    [System.Serializable]
    class DictionaryEntry
    {
        public string key;
        public string value;
    }

    [System.Serializable]
    class DictionaryWrapper
    {
        public List<DictionaryEntry> entries;
    }
}
