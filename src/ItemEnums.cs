global using ConsumeItemType = ConsumableType;

/// <summary>
/// How a consumable is taken. ConsumeItemType is another name for this enum.
/// </summary>
public enum ConsumableType
{
    EAT,
    DRINK
}

public enum WeaponType
{
    one_handed,
    two_handed,
    range,
    wands
}

public enum ArmourType
{
    breastplate,
    helmet,
    bracers,
    greaves,
    boots,
    gloves
}

/// <summary>
/// Equipment slots. The equipment panel's slot objects are named after them.
/// </summary>
public enum EquipmentPlacement
{
    Head,
    Neck,
    Chest,
    LFinger,
    RFinger,
    LEar,
    REar,
    RightHand,
    LeftHand,
    Shoulders,
    Shins,
    Feet,
    Palms
}

/// <summary>
/// Which item_ field of a ShopItem holds the item.
/// </summary>
public enum ShopItemType
{
    Weapon,
    Armour,
    Produce,
    Consumable,
    Ore,
    PreciousOre,
    Tool
}

/// <summary>
/// Which produced_ field of a ProductionLineSO holds the item; the same categories as ShopItemType.
/// </summary>
public enum ProducedItemType
{
    Weapon,
    Armour,
    Produce,
    Consumable,
    Ore,
    PreciousOre,
    Tool
}
