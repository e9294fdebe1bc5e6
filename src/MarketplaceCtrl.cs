/*
 * Runs a marketplace panel that lists items for sale, split into the player's own listings and
 * everyone else's. LoadMarketplace fetches all listings, sorts them by hero id into two
 * dictionaries and builds one slot per listing. Filter buttons, the scope dropdown and static
 * events from MarketItemSlot and ItemSlot then change those dictionaries or the selection state
 * and rebuild the slot list from scratch. A filter or scope change closes the popup if one is
 * open, and the event handlers stay attached only while the panel is enabled.
 */
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceCtrl : MonoBehaviour
{
    [SerializeField] private MarketItemSlot marketItemSlotPrefab;
    [SerializeField] private MarketPopup marketPopupPrefab;
    [SerializeField] private GameObject itemsWrapper;
    [SerializeField] private Transform filtersWrapper;
    [SerializeField] private TMP_Text chooseCatergoryText;
    [SerializeField] private TMP_Dropdown dropdown;

    private HeroStats _heroStats;
    private WorldProps worldProps;
    /// <summary>
    /// Null means no type filter, so every item is listed until a filter button is clicked.
    /// </summary>
    private Type selectedType;
    private int _myHeroId;
    /// <summary>
    /// Cast straight from the dropdown index, so the dropdown's option order must match the enum's
    /// member order.
    /// </summary>
    private MarketplaceScope _selectedScope;

    private MarketplaceFilterButton selectedButton;
    /// <summary>
    /// Both dictionaries are keyed by hero_item_id. myMarketItems holds the listings whose hero_id
    /// equals this player's id, and marketItems holds all the others.
    /// </summary>
    private Dictionary<int, HeroItem> marketItems;
    private Dictionary<int, HeroItem> myMarketItems;
    private MarketPopup _marketPopup;

    private void Awake()
    {
        _heroStats = HeroStats.Instance;
    }

    void Start()
    {
        worldProps = WorldProps.Instance;
        _myHeroId = _heroStats.GetID();

        Button closeButton = transform
            .Find("Top Bar/CloseButton")
            .gameObject
            .GetComponent<Button>();
        closeButton.onClick.AddListener(HideMarketplacePanel);

        marketItems = new Dictionary<int, HeroItem>();
        myMarketItems = new Dictionary<int, HeroItem>();

        initializeFilterButtons();

        dropdown.onValueChanged.AddListener(OnScopeChanged);

        // Deactivating here fires OnDisable, so the static event handlers stay detached until
        // LoadMarketplace reactivates the panel. LoadMarketplace also clears the dictionaries
        // created above, so Start must have run before it is called.
        gameObject.SetActive(false);
    }

    private void OnScopeChanged(int index)
    {
        _selectedScope = (MarketplaceScope)index;
        Debug.Log($"OnScopeChanged: {_selectedScope}");

        if (_marketPopup != null)
        {
            Destroy(_marketPopup.gameObject);

        }

        RePopulateMarketplace();
    }

    private void initializeFilterButtons()
    {
        // The Dropdown entry maps to null and is skipped by the type check below. That child, and
        // any child whose name is missing from the map, gets no filter behaviour.
        Dictionary<string, Type> buttonTypeMap = new Dictionary<string, Type>
        {
            { "Dropdown", null },
            { "Weapon", typeof(WeaponSO) },
            { "Armour", typeof(ArmourSO) },
            { "Consumable", typeof(ConsumableSO) },
            { "Tools", typeof(ToolSO) },
            { "Ores", typeof(RegularOreSO) },
            { "Precious", typeof(PreciousOreSO) },
            { "Produce", typeof(ProduceSO) }
        };


        foreach (Transform child in filtersWrapper)
        {
            if (buttonTypeMap.TryGetValue(child.name, out Type type) && type != null)
            {
                MarketplaceFilterButton filterButton = child.gameObject.AddComponent<MarketplaceFilterButton>();
                filterButton.Initialize(type, OnFilterButtonClick);
            }
        }
    }

    private void OnFilterButtonClick(Type filterType, MarketplaceFilterButton button)
    {
        chooseCatergoryText.gameObject.SetActive(false);
        if (_marketPopup != null)
        {
            Destroy(_marketPopup.gameObject);
        }
        selectedType = filterType;
        Debug.Log($"Selected filter type: {selectedType?.Name ?? "All"}");

        if (selectedButton != null)
        {
            selectedButton.SetSelected(false);
        }

        selectedButton = button;
        selectedButton.SetSelected(true);

        RePopulateMarketplace();
    }

    private void RePopulateMarketplace()
    {
        clearItemsList();
        populateMarketplace();
    }

    private void OnEnable()
    {
        MarketItemSlot.OnMarketPopupOpened += marketPopupOpen;
        MarketItemSlot.OnMarketItemQuantityDecreased += itemQuantityDecrease;
        ItemSlot.OnPutItemOnMarket += itemPutOnMarket;
    }

    private void OnDisable()
    {
        MarketItemSlot.OnMarketPopupOpened -= marketPopupOpen;
        MarketItemSlot.OnMarketItemQuantityDecreased -= itemQuantityDecrease;
        ItemSlot.OnPutItemOnMarket -= itemPutOnMarket;
    }

    /// <summary>
    /// The decrease is applied to the stored HeroItem object itself, so the change shows through
    /// the dictionary. A listing is removed only when its quantity lands exactly on 0. Removal
    /// waits until after the loop, because changing a Dictionary while enumerating it throws.
    /// </summary>
    private void itemQuantityDecrease(int baggageitemid, int quantity, bool myItem)
    {
        Debug.Log("itemQuantityDecrease: " + baggageitemid + " - " + quantity + " - myItem: " + myItem);
        bool deleteItem = false;

        if (myItem)
        {
            foreach (KeyValuePair<int, HeroItem> heroItem in myMarketItems)
            {
                if (heroItem.Key == baggageitemid)
                {
                    heroItem.Value.quantity -= quantity;

                    if (heroItem.Value.quantity == 0)
                    {
                        deleteItem = true;
                    }

                    break;
                }
            }

            if (deleteItem)
            {
                myMarketItems.Remove(baggageitemid);
            }
        }
        else
        {
            foreach (KeyValuePair<int, HeroItem> heroItem in marketItems)
            {
                if (heroItem.Key == baggageitemid)
                {
                    heroItem.Value.quantity -= quantity;

                    if (heroItem.Value.quantity == 0)
                    {
                        deleteItem = true;
                    }

                    break;
                }
            }

            if (deleteItem)
            {
                marketItems.Remove(baggageitemid);
            }
        }


        RePopulateMarketplace();
    }

    /// <summary>
    /// Keys are unique, so at most one listing matches. A match only gains quantity and keeps its
    /// old price, while a new listing takes the given price and this player's id, so it lands on
    /// the Selling side.
    /// </summary>
    private void itemPutOnMarket(int baggageitemid, string itemGuid, int quantity, int price)
    {
        Debug.Log("itemQuantityDecrease: " + baggageitemid + " - " + quantity);
        bool entryFound = false;
        // entryFound becomes true when an existing listing was found and its quantity increased.
        foreach (KeyValuePair<int, HeroItem> heroItem in myMarketItems)
        {
            if (heroItem.Key == baggageitemid)
            {
                heroItem.Value.quantity += quantity;
                entryFound = true;
            }
        }

        if (!entryFound)
        {
            HeroItem newMarketEntry = new HeroItem();
            newMarketEntry.hero_item_id = baggageitemid;
            newMarketEntry.hero_id = HeroStats.Instance.GetID();
            newMarketEntry.item_id = itemGuid;
            newMarketEntry.quantity = quantity;
            newMarketEntry.price = price;

            myMarketItems.Add(newMarketEntry.hero_item_id, newMarketEntry);
        }

        RePopulateMarketplace();
    }



    private void HideMarketplacePanel()
    {
        gameObject.SetActive(false);
    }

    public void LoadMarketplace()
    {
        gameObject.SetActive(true);
        Debug.Log("loading marketplace...");
        marketItems.Clear();
        myMarketItems.Clear();
        clearItemsList();

        RequestHelper options = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/baggage/show",
            Params = new Dictionary<string, string>
            {
                { "origin", "marketplace" }
            },
            EnableDebug = true
        };


        RestClient.Get(options).Then(res =>
        {
            Debug.Log("LOAD Marketplace INVENTORY: ");
            Debug.Log(res.Text);

            // The response body is treated as a bare JSON array and wrapped as the Items field of
            // an object before JsonHelper reads it, so [...] becomes {"Items":[...]}.
            string wrappedJson = $"{{\"Items\":{res.Text}}}";

            // Now you can safely deserialize it
            Debug.Log("Wrapped JSON for deserialization: " + wrappedJson);

            foreach (HeroItem heroItem in JsonHelper.FromJson<HeroItem>(wrappedJson))
            {
                if (_myHeroId == heroItem.hero_id)
                {
                    // Dictionary.Add throws on a repeated hero_item_id, so the response must not
                    // contain the same listing twice.
                    myMarketItems.Add(heroItem.hero_item_id, heroItem);
                }
                else
                {
                    marketItems.Add(heroItem.hero_item_id, heroItem);
                }
                
            }

            populateMarketplace();
        });
    }

    private void clearItemsList()
    {
        // Destroy is deferred to the end of the frame, so the old slots still exist as children
        // while populateMarketplace adds the new ones in the same call.
        foreach (Transform child in itemsWrapper.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void populateMarketplace()
    {
        // Scope value 0 shows both sides. The player's own listings are added first, so they come
        // first in itemsWrapper's child order.
        if (_selectedScope == MarketplaceScope.Selling || _selectedScope == 0)
        {
            foreach (KeyValuePair<int, HeroItem> heroItem in myMarketItems)
            {
                populateMarketplaceSlot(heroItem);
            }
        }

        if (_selectedScope == MarketplaceScope.ToBuy || _selectedScope == 0)
        {
            foreach (KeyValuePair<int, HeroItem> heroItem in marketItems)
            {
                populateMarketplaceSlot(heroItem);
            }
        }
    }

    private void populateMarketplaceSlot(KeyValuePair<int, HeroItem> heroItem)
    {
        ItemSO itemIdData = worldProps.getItemById(heroItem.Value.item_id);

        // Listings whose item id WorldProps does not know are skipped silently. The type filter
        // below compares exact types with GetType, so an item whose class derives from the
        // selected type is not shown under that filter.
        if (itemIdData == null)
        {
            return;
        }

        // Filter by type if a filter is selected
        if (selectedType != null && itemIdData.GetType() != selectedType)
        {
            return; // Skip this item if it doesn't match the filter
        }

        // The ownership flag passed to the slot is recomputed from hero_id rather than taken from
        // the dictionary the entry came from.
        Instantiate(
            marketItemSlotPrefab,
            itemsWrapper.transform
        ).Initialize(itemIdData, heroItem.Value, _myHeroId == heroItem.Value.hero_id, heroItem.Key);
    }

    /// <summary>
    /// A null slot acts as a close request: the current popup is destroyed and none is created.
    /// </summary>
    private void marketPopupOpen(MarketItemSlot itemSlot)
    {
        if (_marketPopup != null)
        {
            Destroy(_marketPopup.gameObject);

        }

        if (itemSlot == null)
        {
            if (_marketPopup != null)
            {
                Destroy(_marketPopup.gameObject);
            }

            return;
        }

        _marketPopup = Instantiate(
            marketPopupPrefab,
            transform
        );

        _marketPopup.SetItemSlot(itemSlot);
    }
}
