/*
 * An asset for one production recipe: up to three ingredients with quantities, the item produced,
 * the required occupation level, experience rewards and the production time.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Production/Production Lines")]
public class ProductionLineSO : BaseScriptableObject
{
    /// <summary>
    /// The type picks which produced_ field is meant; only one of them is relevant for a given
    /// type.
    /// </summary>
    public ProducedItemType producedType;
    public ItemSO produced_Weapon;
    public ItemSO produced_Armour;
    public ItemSO produced_Produce;
    public ItemSO produced_Consumable;
    public ItemSO produced_Ore;
    public ItemSO produced_PreciousOre;
    public ItemSO produced_Tool;
    /// <summary>
    /// The field is hidden from the Inspector, so it is filled in code. ProductionLocationSO groups
    /// lines by this value.
    /// </summary>
    [HideInInspector] public ItemSO produced; //used to display the proper ItemSO in ProductionLing UI 
    /// <summary>
    /// These Range limits only constrain editing in the Inspector, not values set in code.
    /// </summary>
    [Range(0, 10)] public int requiredOccupationLevel;
    public ItemSO ingredient1;
    [Range(0, 30)] public int ingredient1Quantity;
    public ItemSO ingredient2;
    [Range(0, 30)] public int ingredient2Quantity;
    public ItemSO ingredient3;
    [Range(0, 30)] public int ingredient3Quantity;

    [Range(1, 5)] public int producedQuantity = 1;

    [Range(0, 50)] public int heroExp;
    [Range(0, 50)] public int occupationExp;

    [Tooltip("Production time in minutes (1-5000)")]
    [Range(1, 5000)] public int productionTime;
}
