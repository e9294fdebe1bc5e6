/*
 * Shows one marketplace listing (icon, quantity, price) and reports clicks through static
 * callbacks. A right click raises OnMarketPopupOpened with this slot, and a left click raises it
 * with null. BuyItem and RevokeItem post the chosen quantity to the baggage endpoints. On success
 * they raise OnMarketItemQuantityDecreased, add a generated HeroItem to HeroInventory and adjust
 * HeroStats. A baggageItemId of -1 marks a slot priced as a min–max range rather than a single
 * price.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MarketItemSlot : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Both callbacks are invoked without a null check, so a subscriber must be attached before any
    /// click, buy or revoke, or a NullReferenceException is thrown.
    /// </summary>
    public static event MarketPopupOpened OnMarketPopupOpened;
    /// <summary>
    /// Declared as a plain static delegate field, not an event, so outside code can also assign or
    /// invoke it directly.
    /// </summary>
    public static MarketItemQuantityDecreased OnMarketItemQuantityDecreased;

    public delegate void MarketItemQuantityDecreased(int baggageItemId, int quantity, bool myItem);
    public delegate void MarketPopupOpened(MarketItemSlot itemSlot);

    [SerializeField] private TextMeshProUGUI slotQuantity;
    [SerializeField] private TextMeshProUGUI slotPrice;
    [SerializeField] private Image slotButtonImage;
    [SerializeField] private Image image;
    
    private ItemSO item;
    private int quantity;
    private int price;
    private int priceMin;
    private int priceMax;
    private bool isGroup;
    private bool myItem;
    public int baggageItemId { get; private set; }
    

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("Right-clicked Eq Item!");
            OnMarketPopupOpened.Invoke(this);
            return;
        }
        Debug.Log("Left-clicked Eq Item!");
        OnMarketPopupOpened.Invoke(null);
        return;
    }


    public void Initialize(ItemSO itemSO, HeroItem heroItem, bool myItem, int baggageItemId = -1)
    {
        this.myItem = myItem;
        if (myItem){
            Debug.Log("Initialize baggage item: "+baggageItemId + ", myItem: "+ myItem +", heroItem: "+JsonUtility.ToJson(heroItem));
            // Own listings get a translucent green tint (alpha 85 of 255).
            slotButtonImage.color = new Color32(76, 207, 56, 85);
        }
        loadItemData(itemSO);
        // The id must be set before setPrice, because setPrice picks its branch from
        // baggageItemId.
        setBaggageItemId(baggageItemId);
        setQuantity(heroItem.quantity);
        // Both bounds get the same value, so a slot with id -1 shows something like "15 - 15".
        setPrice(heroItem.GetSafePrice(), heroItem.GetSafePrice());
    }

    private void loadItemData(ItemSO item)
    {
        this.item = item;
        image.sprite = item.image;
    }

    private void setQuantity(int qty)
    {
        this.quantity = qty;
        this.slotQuantity.text = qty.ToString();
    }

    private void setPrice(int priceMin, int priceMax){
        // Only this branch sets price; with id -1, price keeps its earlier value, 0 on a fresh
        // slot, and GetPrice returns that.
        if (baggageItemId != -1){
            this.price = priceMin;
            this.slotPrice.text = price.ToString();
        }
        else
        {
            this.priceMin = priceMin;
            this.priceMax = priceMax;
            this.slotPrice.text = priceMin + " - " + priceMax;
        }

    }

    public ItemSO GetItem(){
        return this.item;
    }

    public int GetQuantity(){
        return this.quantity;
    }

    public int GetPrice(){
        return this.price;
    }

    public bool IsMyItem(){
        return this.myItem;
    }

    private void setBaggageItemId(int baggageItemId){
        this.baggageItemId = baggageItemId;
    }

    public void BuyItem(object qty)
    {
        // The quantity arrives boxed; unboxing anything other than an int throws
        // InvalidCastException.
        int quantity = (int)qty;
        Debug.Log("buying from marketplace " + this.item.guid + ", baggageItemId=" + this.baggageItemId +", quantity: " + quantity);

        //close popup
        OnMarketPopupOpened.Invoke(null);

        //check wallet lol
        int gold = HeroStats.Instance.GetData().gold;
        // The local check uses the displayed unit price: price 15 and quantity 3 need 45 gold
        // before any request is sent.
        int totalPrice = this.price * quantity;
        if (gold < totalPrice)
        {
            Debug.Log("Not enough gold. Need: " + totalPrice + ", Have: " + gold);
            UIManager.Instance.ShowWarningBubble("Not enough gold to purchase " + item.name + ".\nNeed: " + totalPrice + " gold, Have: " + gold + " gold.");
            return; // Exit if insufficient gold
        }

        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/baggage/buy",
            Params = new Dictionary<string, string>
            {
                {"baggage_item_id", this.baggageItemId.ToString()},
                {"quantity", quantity.ToString()},
            },
            EnableDebug = true
        };
        RestClient.Post(request)
            .Then(res =>
            {
                Debug.Log(res.Text);
                BuyItemResponse buyItemResponse = BuyItemResponse.CreateFromJSON(res.Text);
                // The server's purchased quantity and per-item price are used from here on, not
                // the requested amount or the slot's price.
                int quantityPurchased = buyItemResponse.quantity_purchased;
                int pricePerItem = buyItemResponse.price_per_item;
                if (buyItemResponse.success)
                {
                    OnMarketItemQuantityDecreased.Invoke(this.baggageItemId, quantityPurchased, false);

                    HeroItem generatedHeroItem = new HeroItem();
                    generatedHeroItem.hero_item_id = buyItemResponse.hero_item_id;
                    generatedHeroItem.hero_id = HeroStats.Instance.GetID();
                    generatedHeroItem.item_id = item.guid;
                    generatedHeroItem.quantity = quantityPurchased;
                    HeroInventory.Instance.amendHeroInventoryByHeroItem(generatedHeroItem, quantity);

                    HeroStats.Instance.incrementNumericStat("baggage_taken", quantityPurchased);
                    // Gold is lowered by the server figures: 2 bought at 15 each subtract 30.
                    HeroStats.Instance.incrementNumericStat("gold", -1 * (quantityPurchased * pricePerItem));
                }
                else
                {
                    Debug.Log("Could not buy. Error: " + buyItemResponse.error_message);
                    UIManager.Instance.ShowWarningBubble(buyItemResponse.error_message);
                }
                // Default params are cleared only when a response arrives; a failed request only
                // logs its message.
                RestClient.ClearDefaultParams();
            }).Catch(err => Debug.Log(err.Message));
    }

    /// <summary>
    /// Withdraws the player's own listing. No gold check is made, and a failure is only logged,
    /// without a warning bubble.
    /// </summary>
    public void RevokeItem(object qty)
    {
        int quantity = (int)qty;
        Debug.Log("revoking from marketplace " + this.item.guid + ", baggageItemId=" + this.baggageItemId +", quantity: " + quantity);

        // close popup
        OnMarketPopupOpened.Invoke(null);

        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/baggage/revoke",
            Params = new Dictionary<string, string>
            {
                {"baggage_item_id", this.baggageItemId.ToString()},
                {"quantity", quantity.ToString()},
            },
            EnableDebug = true
        };
        RestClient.Post(request)
            .Then(res =>
            {
                Debug.Log(res.Text);
                RevokeItemResponse revokeItemResponse = RevokeItemResponse.CreateFromJSON(res.Text);
                int quantityRevoked = revokeItemResponse.quantity;
                if (revokeItemResponse.success)
                {
                    // The true flag marks the decrease as coming from the player's own listing.
                    OnMarketItemQuantityDecreased.Invoke(this.baggageItemId, quantityRevoked, true);
                    HeroItem generatedHeroItem = new HeroItem();
                    generatedHeroItem.hero_item_id = revokeItemResponse.hero_item_id;
                    generatedHeroItem.hero_id = HeroStats.Instance.GetID();
                    generatedHeroItem.item_id = item.guid;
                    generatedHeroItem.quantity = quantityRevoked;
                    HeroInventory.Instance.amendHeroInventoryByHeroItem(generatedHeroItem, quantity);
                    HeroStats.Instance.incrementNumericStat("baggage_taken", quantityRevoked);
                }
                else
                {
                    Debug.Log("Could not revoke. Error: " + revokeItemResponse.error_message);
                }
                RestClient.ClearDefaultParams();
            }).Catch(err => Debug.Log(err.Message));
    }
}
