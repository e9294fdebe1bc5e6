/*
 * Scene harness for the items manager: Awake loads the data, then Start logs each loaded
 * consumable's key, name and health recovery and dumps the whole collection as indented JSON.
 */
using DatabaseSystem.Managers;
using Newtonsoft.Json;
using UnityEngine;

namespace DatabaseSystem.Tests
{
    public class InventoryTestContext : MonoBehaviour
    {
        [SerializeField] private ItemsDataManager itemsDataManager;

        private void Awake()
        {
            itemsDataManager.Initialize();
        }

        private void Start()
        {
            foreach (var item in itemsDataManager.GetAllDataObjects())
            {
                Debug.Log($"Added new item to backpack - id:[{item.Key}] name:[{item.Value.name}, healthRecovery:[{item.Value.healthRecovery}]]");
            }

            var toSerialize = itemsDataManager.GetAllDataObjects();
            // Ignoring reference loops keeps the serializer from throwing when an object graph
            // refers back to an object already being written.
            Debug.Log(JsonConvert.SerializeObject(
                toSerialize, 
                Formatting.Indented,
                new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }));
        }
    }
}
