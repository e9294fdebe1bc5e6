using System.Collections.Generic;
using Proyecto26;
using UnityEngine;

/// <summary>
/// Singleton built by the static constructor. It holds the marketplace listings keyed by
/// hero_item_id.
/// </summary>
public class MarketplaceInventory
{
    public delegate void MarketplaceInventoryUpdate();
    // Singleton instance
    private static readonly MarketplaceInventory instance;
    public static event MarketplaceInventoryUpdate OnMarketplaceInventoryUpdated;
    static MarketplaceInventory()
    {
        instance = new MarketplaceInventory();
    }
    private Dictionary<int, HeroItem> inventory = new Dictionary<int,HeroItem>();
    // Private constructor to prevent instantiation from outside
    private MarketplaceInventory(){}

    public static MarketplaceInventory Instance
    {
        get { return instance; }
    }

    public void LoadMarketplaceInventory()
    {
        //first retrieve the bearer_token in PlayerPrefs
        RestClient.DefaultRequestHeaders["Authorization"] = PlayerPrefs.GetString("bearer_token");

        RestClient.Get(Globals.apiBasePath +  "/baggage/info")
            .Then(res =>
            {
                Debug.Log("LOAD Marketplace INVENTORY: ");
                Debug.Log(res.Text);
                // The response is a bare array, so it is handed to JsonHelper wrapped under an
                // Items key.
                HeroItem[] baggageItems = JsonHelper.FromJson<HeroItem>("{\"Items\":" + res.Text + "}");
                // Each reply empties the dictionary first, so two loads do not add the same ids
                // twice.
                inventory.Clear();
                foreach (HeroItem baggageItem in baggageItems)
                {
                    inventory.Add(baggageItem.hero_item_id, baggageItem);
                }
                OnMarketplaceInventoryUpdated?.Invoke();
                
            });


        }

    public void ReLoadMarketplaceInventory()
    {
        Debug.Log("RELOADING INVENTORY: ");
        // A new dictionary replaces the old one, so references obtained earlier from
        // getMarketplaceItems keep the old contents.
        inventory = new Dictionary<int, HeroItem>();
        LoadMarketplaceInventory();
    }

    // Method to retrieve the marketplace items
    public Dictionary<int, HeroItem> getMarketplaceItems()
    {
        return inventory;
    }
}
