// Stand-in for UnityEngine.Localization.Tables.StringTable (Localization package): one string table of the
// game's one language, kept as the asset Resources/Localization/<table name>.json:
// {"script": "UnityEngine.Localization.Tables.StringTable", "entries": [{"key": "Year", "value": "Year"}]}.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    /// <summary>The texts of one table, by key.</summary>
    public class StringTable : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string key;
            public string value;
        }

        public List<Entry> entries = new List<Entry>();

        /// <summary>The entry's text, or null when the table lacks it.</summary>
        public string GetText(string key) => entries.Find(e => e.key == key)?.value;
    }
}
