/*
 * A fixed-price shop entry. Start connects the button to buyItem, and loadItemData fills the icon
 * and price text. buyItem checks gold locally and then posts a purchase of exactly one unit. On
 * success it subtracts the shop price, increments baggage_taken, shows a bubble and reloads the
 * whole hero inventory.
 */
using System;
using System.Collections.Generic;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ShopItemSlot : MonoBehaviour
{
    public ShopItem shopItem;
    public TextMeshProUGUI text;
    public Image image;
    public Button itemButton;
    /// <summary>
    /// Kept as a field; each click replaces it with a new request.
    /// </summary>
    RequestHelper currentRequest;

    // Start is called before the first frame update
    void Start()
    {
        itemButton.GetComponent<Button>().onClick.AddListener(buyItem);
    }
    
    public void loadItemData(ShopItem shopItem){
        this.shopItem = shopItem;

        image.GetComponent<UnityEngine.UI.Image>().sprite = shopItem.item.image;
        text.GetComponent<TextMeshProUGUI>().text = shopItem.price.ToString();
    }
    
    public void buyItem()
    {
        Debug.Log("buying "+this.shopItem.item.guid + ", price=" + this.shopItem.price);

        int gold = HeroStats.Instance.GetData().gold;
        // Checked before any request is sent; the server is not asked when gold is short.
        if (gold < this.shopItem.price)
        {
            Debug.Log("Not enough gold. Need: "+ this.shopItem.price + ", Have: " + gold);
            UIManager.Instance.ShowWarningBubble("Not enough gold to purchase "+ shopItem.item.name + ".\nNeed: "+ this.shopItem.price + " gold, Have: " + gold + " gold."); 
            return; // Exit if insufficient gold
        }

        currentRequest = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/baggage/purchase",
            Params = new Dictionary<string, string>
            {
                {"item_id", this.shopItem.item.guid.ToString()},
                {"quantity", "1"},
            },
            EnableDebug = true
        };
        RestClient.Post(currentRequest)
            .Then(res =>
            {
                Debug.Log(res.Text);

                PurchaseItemResponse purchaseItemResponse = PurchaseItemResponse.CreateFromJSON(res.Text);
                
                if (purchaseItemResponse.success)
                {
                    // The local shop price is subtracted, not a figure from the response.
                    HeroStats.Instance.DecreaseGold(this.shopItem.price);
                    HeroStats.Instance.incrementNumericStat("baggage_taken", 1);
                    UIManager.Instance.ShowInfoBubble("Purchased " + this.shopItem.item.name + "...");
                    // The inventory is reloaded from the server instead of being changed locally.
                    HeroInventory.Instance.ReLoadHeroInventory();
                }
                else
                {
                    Debug.Log("Not Purchased. Error: " + purchaseItemResponse.error_message);
                    UIManager.Instance.ShowWarningBubble("Couldn't purchase " + this.shopItem.item.name + "...\nError: " + purchaseItemResponse.error_message);
                }
                // Runs only when a response arrives; a failed request only logs its message.
                RestClient.ClearDefaultParams();
            }).Catch(err => Debug.Log(err.Message));
    }
    
}
