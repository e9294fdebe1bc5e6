using System.Collections.Generic;

/// <summary>
/// Reply of GET /hero/equipment: the items the hero wears.
/// </summary>
[System.Serializable]
public class HeroEquipmentResponse
{
    public List<HeroEquipmentItem> data;
}

/// <summary>
/// type_id is the item's kind, which decides the slot (see HeroEquipment.LoadHeroEquipment).
/// </summary>
[System.Serializable]
public class HeroEquipmentItem
{
    public int type_id;
    public string item_id;
    public int hero_item_id;
}
