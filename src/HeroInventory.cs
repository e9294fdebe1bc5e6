/*
 * Holds the hero's baggage in a single shared dictionary keyed by the per-stack baggage id, while
 * many lookups go by the shared item id instead. Creating the instance sets the client-wide
 * Authorization header and starts loading the baggage list. Each reply empties and refills the
 * dictionary and then raises OnInventoryUpdated. Between loads, the amend methods change
 * quantities locally, drop a stack when it reaches exactly zero, and fall back to a full reload
 * when an item id is not yet known. UseItem asks the server to consume one item; on success it
 * decrements the stack and passes the returned stat values to HeroStats.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class HeroInventory {
    private static readonly HeroInventory instance;
    /// <summary>
    /// Keyed by hero_item_id; each value carries its own item_id, so several stacks may share one
    /// item id.
    /// </summary>
    private Dictionary<int, HeroItem> inventory = new Dictionary<int, HeroItem>();

    // Reload inventory:
    public delegate void InventoryUpdate();
    public static event InventoryUpdate OnInventoryUpdated;

    // Explicit static constructor to tell C# compiler
    // not to mark type as beforefieldinit
    static HeroInventory()
    {
        instance = new HeroInventory();
    }

    private HeroInventory()
    {
        LoadHeroInventory();
    }

    public static HeroInventory Instance
    {
        get
        {
            return instance;
        }
    }

    private void LoadHeroInventory()
    {
        // NEED TO BE LOGGED
        Debug.Log("PlayerPrefs.GetString(\"bearer_token\") present:" + !string.IsNullOrEmpty(PlayerPrefs.GetString("bearer_token")));
        // Sets a default header on the whole client, so every later request from any class also
        // carries the stored token.
        RestClient.DefaultRequestHeaders["Authorization"] = PlayerPrefs.GetString("bearer_token");
        RestClient.Get(Globals.apiBasePath + "/baggage/info").Then(res => {
            Debug.Log("load INVENTORY: ");
            Debug.Log(res.Text);
            var itemsJson = JsonConvert.DeserializeObject<List<HeroItem>>(res.Text);
            // Emptied inside the callback so that repeated replies do not collide on keys; a reply
            // that lists one hero_item_id twice still makes Add throw.
            inventory.Clear();
            foreach (var item in itemsJson)
            {
                inventory.Add(item.hero_item_id, item);
            }
            PrintHeroInventoryToConsole();
            OnInventoryUpdated?.Invoke();
        });
    }

    public void ReLoadHeroInventory()
    {
        Debug.Log("RELOADING INVENTORY: ");
        // Starts from an empty dictionary; each reply empties it again before adding, so the
        // replies to two reloads in quick succession do not add the same ids twice.
        inventory = new Dictionary<int, HeroItem>();
        LoadHeroInventory();
    }

    public Dictionary<int, HeroItem> getHeroItems()
    {
        // Returns the live dictionary; after ReLoadHeroInventory the field points at a new one, so
        // a reference taken earlier no longer tracks changes.
        return inventory;
    }

    public void PrintHeroInventoryToConsole()
    {
        foreach (var (inventoryItem, heroItem) in inventory)
        {
        }
    }

    /// <summary>
    /// When the stack is absent, the item is stored as given, with its own quantity, and
    /// quantityChange is not applied; for example, a new item with quantity 2 and quantityChange 5
    /// ends with quantity 2.
    /// </summary>
    public void amendHeroInventoryByHeroItem(HeroItem heroItem, int quantityChange)
    {
        if (inventory.ContainsKey(heroItem.hero_item_id))
        {
            amendHeroInventoryByBaggageItemId(heroItem.hero_item_id, quantityChange);
        }
        else // this action was never performed/item does not exists > just add some:
        {
            inventory.Add(heroItem.hero_item_id, heroItem);
            OnInventoryUpdated.Invoke();
        }
    }

    public void amendHeroInventoryByBaggageItemId(int baggageItemId, int quantityChange)
    {
        // The indexer throws KeyNotFoundException for an unknown id. Only an exact zero removes
        // the stack: quantity 3 with change -3 removes it, while change -4 leaves it at -1.
        inventory[baggageItemId].quantity += quantityChange;
        if (inventory[baggageItemId].quantity == 0)
        {
            inventory.Remove(baggageItemId);
        }
        OnInventoryUpdated.Invoke();
    }
    
    public void amendHeroInventoryByItemId(string itemId, int quantityChange)
    {
        int? inventoryItemId = _getInventoryItemIdByItemId(itemId);
        // No stack has this item id, so quantityChange is not applied locally; the count comes
        // from the server list that the reload fetches.
        if (inventoryItemId == null) // item not in inventory, need to reload calling API
        {
            Debug.Log("Item " + itemId + " not in inventory yet, reloading inventory to fetch new item data");
            ReLoadHeroInventory();
            return;
        }
        amendHeroInventoryByBaggageItemId((int)inventoryItemId, quantityChange);
        
    }

    /// <summary>
    /// Applies several changes keyed by item id. An unknown id with a positive change and an entry
    /// in newItems is added with the quantity stored in that entry, not with the change. Any other
    /// unknown id marks the whole inventory for reload. Known ids get the change added, with the
    /// same exact-zero removal as amendHeroInventoryByBaggageItemId.
    /// </summary>
    public void BatchAmendInventoryByItemIds(Dictionary<string, int> changes, Dictionary<string, HeroItem> newItems = null)
    {
        bool needsReload = false;
        
        foreach (var (itemId, quantityChange) in changes)
        {
            int? inventoryItemId = _getInventoryItemIdByItemId(itemId);
            
            
            if (inventoryItemId == null)
            {
                // Item not in inventory - check if we have data for it
                if (newItems != null && newItems.ContainsKey(itemId) && quantityChange > 0)
                {
                    // Add new item locally using the provided data
                    HeroItem newItem = newItems[itemId];
                    Debug.Log($"<color=green>[HeroInventory] Adding new item to inventory: {itemId} (hero_item_id: {newItem.hero_item_id}, qty: {newItem.quantity})</color>");
                    inventory.Add(newItem.hero_item_id, newItem);
                }
                else
                {
                    Debug.Log("Item " + itemId + " not in inventory yet and no new item data provided, will reload inventory");
                    needsReload = true;
                    continue; // Skip processing this item, reload will handle it
                }
            }
            else
            {
                // Item exists - update quantity (could be combine, split, or consume 1,2,3...)
                inventory[(int)inventoryItemId].quantity += quantityChange;

                if (inventory[(int)inventoryItemId].quantity == 0)
                {
                    inventory.Remove((int)inventoryItemId);
                }
            }
        }
        
        // If any item was not in inventory and we had no data, reload entire inventory from API
        if (needsReload)
        {
            // The reload replaces the dictionary before sending its request, so the local edits
            // made earlier in this loop are dropped; the dictionary stays empty until the server's
            // list arrives.
            ReLoadHeroInventory();
            return; // OnInventoryUpdated will be called by ReLoadHeroInventory
        }

        OnInventoryUpdated.Invoke();
    }

    public int GetItemQuantityByItemId(string itemId)
    {
        // When several stacks share the item id, only the first stack the dictionary yields is
        // counted, not their total.
        int? inventoryItemId = _getInventoryItemIdByItemId(itemId);

        if (inventoryItemId != null)
        {
            return inventory[(int)inventoryItemId].quantity;
        }
        // not in inventory
        return 0;
    }

    /// <summary>
    /// Scans every stack and returns the baggage id of the first one whose item_id matches, or null
    /// when none does.
    /// </summary>
    private int? _getInventoryItemIdByItemId(string itemId)
    {
        foreach (var (inventoryItemId, heroItem) in inventory)
        {
            if (heroItem.item_id == itemId)
            {
                return inventoryItemId;
            }
        }
        return null;
    }

    public void UseItem(ItemSO item, int baggageItemId)
    {
       
        // Compares exact runtime types, so a subclass of ConsumableSO is rejected here as well.
        if (item.GetType() != typeof(ConsumableSO))
        {
            Debug.Log("item " + item.name + " is not Consumable, can't use it...");
            return;
        }
        
        var consumable = (ConsumableSO)item;

        Debug.Log("using " + item.guid + ", baggageItemId=" + baggageItemId);

        // Play sound based on consumable type
        if (consumable.type == ConsumeItemType.EAT)
        {
            // The sound and the bubble play before the server answers, even if the use is then
            // refused.
            AdHocSoundPlayer.Instance.PlayEatingSound();
            UIManager.Instance.ShowInfoBubble("Eating " + item.name + "...");
        }
        else
        {
            AdHocSoundPlayer.Instance.PlayDrinkingSound();
            UIManager.Instance.ShowInfoBubble("Drinking " + item.name + "...");
        }

        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/baggage/use",
            Params = new Dictionary<string, string>
            {
                {"baggage_item_id", baggageItemId.ToString()}
            },
            EnableDebug = true
        };
        RestClient.Post(request).Then(res => {
            Debug.Log(res.Text);
            var useItemResponse = UseItemResponse.CreateFromJSON(res.Text);
            if (useItemResponse.success)
            {
                // Only a confirmed use decrements the stack by one, which removes it when it held
                // a single item.
                amendHeroInventoryByBaggageItemId(baggageItemId, -1); // remove occupied inventory slot, if 0 items in this slot
                // Takes the stat values from the server rather than adding the consumable's
                // recovery locally.
                HeroStats.Instance.updateStats(useItemResponse.hero_data_to_update);

                // Show actual recovery values applied on backend (after max stats cap)
                UIManager.Instance.ShowInfoBubble(prepareSuccessMessage(consumable.model, useItemResponse.actual_recovery));
            }
            else
            {
                Debug.Log("Not Used. Error: " + useItemResponse.error_message);
                UIManager.Instance.ShowWarningBubble(useItemResponse.error_message);
            }
            // Clears default params set for the whole client, on a reply as on an error.
            RestClient.ClearDefaultParams();
        }).Catch(err =>
        {
            Debug.Log(err.Message);
            UIManager.Instance.ShowWarningBubble(err.Message);
            RestClient.ClearDefaultParams();
        });
    }

    /// <summary>
    /// Builds text such as "Recovered 20 health and 5 mana" from health 20, stamina 0 and mana 5;
    /// values of zero or below are skipped, so if all three are skipped the text is just "Recovered
    /// ". When actualRecovery is given, all three values come from it, zeros included, and the
    /// consumable's values are not read.
    /// </summary>
    private string prepareSuccessMessage(Consumable consumable, ActualRecovery actualRecovery = null)
    {
        string msg = "Recovered ";
        bool isCombined = false;

        // Use actual recovery values from backend if available, otherwise fall back to ScriptableObject values
        int healthToShow = actualRecovery != null ? actualRecovery.health : consumable.healthRecovery;
        int staminaToShow = actualRecovery != null ? actualRecovery.stamina : consumable.staminaRecovery;
        int manaToShow = actualRecovery != null ? actualRecovery.mana : consumable.manaRecovery;

        if (healthToShow > 0)
        {
            isCombined = true;
            msg += healthToShow + " health";
        }
        if (staminaToShow > 0)
        {
            if (isCombined)
            {
                msg += " and ";
            }
            msg += staminaToShow + " stamina";
            isCombined = true;
        }
        if (manaToShow > 0)
        {
            if (isCombined)
            {
                msg += " and ";
            }
            msg += manaToShow + " mana";
            isCombined = true;
        }
        return msg;
    }
    
    /// <summary>
    /// Returns true at the first stack whose item resolves to exactly a ConsumableSO with a model
    /// that recovers stamina; stacks whose lookup gives null are skipped.
    /// </summary>
    public bool HasStaminaReplenishingItems()
    {
        foreach (var (inventoryItemId, heroItem) in inventory)
        {
            ItemSO item = WorldProps.Instance.getItemById(heroItem.item_id);
            if (item != null)
            {
                if (item.GetType() == typeof(ConsumableSO))
                {
                    ConsumableSO consumable = (ConsumableSO)item;
                    if (consumable.model != null && consumable.model.staminaRecovery > 0)
                    {
                        return true;
                    }
                }   
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same scan as HasStaminaReplenishingItems, testing health recovery instead.
    /// </summary>
    public bool HasHealthReplenishingItems()
    {
        foreach (var (inventoryItemId, heroItem) in inventory)
        {
            ItemSO item = WorldProps.Instance.getItemById(heroItem.item_id);
            if (item != null)
            {
                if (item.GetType() == typeof(ConsumableSO))
                {
                    ConsumableSO consumable = (ConsumableSO)item;
                    if (consumable.model != null && consumable.model.healthRecovery > 0)
                    {
                        return true;
                    }
                }   
            }
        }

        return false;
    }
}
