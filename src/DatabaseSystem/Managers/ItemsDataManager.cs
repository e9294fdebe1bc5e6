/*
 * Loads every ConsumableSO asset under a configurable Resources folder into the inherited
 * dictionary, keyed by guid, whenever Initialize runs.
 */
using DatabaseSystem.ScriptableObjects;
using UnityEngine;

namespace DatabaseSystem.Managers
{
    public class ItemsDataManager : DataManager<string, Consumable>
    {
        [SerializeField] private string resourcesItemsFolder;
        
        private void LoadFromResources()
        {
            // A new dictionary discards entries from any earlier load.
            dataDictionary = new();

            var data = Resources.LoadAll<ConsumableSO>(resourcesItemsFolder);

            foreach (var dataItem in data)
            {
                TryPutDataItem(dataItem.guid, dataItem.model);
            }
        }

        public void Initialize()
        {
            LoadFromResources();
        }
    }
}
