/*
 * An asset for a shop location with its list of items for sale, each with a type-selected item and
 * a price.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Locations/Shops")]
public class ShopSO : LocationSO
{
    [SerializeField] private List<ShopItem> availableItems = new List<ShopItem>();
    /// <summary>
    /// The live list is returned, so changes made by callers change the asset's list.
    /// </summary>
    public List<ShopItem> GetAvailableItems() => availableItems;
}
[Serializable]
public class ShopItem
{
    /// <summary>
    /// The type picks which item_ field applies; item is hidden and filled in code.
    /// </summary>
    public ShopItemType itemType;
    public ItemSO item_Weapon;
    public ItemSO item_Armour;
    public ItemSO item_Produce;
    public ItemSO item_Consumable;
    public ItemSO item_Ore;
    public ItemSO item_PreciousOre;
    public ItemSO item_Tool;
    [HideInInspector] public ItemSO item; //used to display the proper ItemSO in Shopping UI
    public int price = 5;
}
