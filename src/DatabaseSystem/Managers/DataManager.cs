using System.Collections.Generic;
using UnityEngine;

namespace DatabaseSystem.Managers
{
    /// <summary>
    /// Base for components that keep game data in memory by key. Subclasses create dataDictionary
    /// and fill it with TryPutDataItem.
    /// </summary>
    public abstract class DataManager<TKey, TValue> : MonoBehaviour
    {
        protected Dictionary<TKey, TValue> dataDictionary;

        /// <summary>
        /// Adds the item unless the key is already there; the first item for a key is kept.
        /// </summary>
        protected bool TryPutDataItem(TKey key, TValue value)
        {
            return dataDictionary.TryAdd(key, value);
        }

        public Dictionary<TKey, TValue> GetAllDataObjects()
        {
            return dataDictionary;
        }
    }
}
