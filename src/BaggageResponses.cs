using UnityEngine;

// Replies of the /baggage/* requests. They are read with JsonUtility (CreateFromJSON), so field
// names must match the server's JSON keys exactly, case included.

/// <summary>
/// Reply of /baggage/equipHero and /baggage/unEquipHeroAll.
/// </summary>
[System.Serializable]
public class SimpleAPIResponse
{
    public bool success;
    public string error_message;

    public static SimpleAPIResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<SimpleAPIResponse>(jsonString);
    }
}

/// <summary>
/// Reply of /baggage/use and /baggage/drop; a drop only fills success and error_message.
/// </summary>
[System.Serializable]
public class UseItemResponse
{
    public bool success;
    public string error_message;
    public HeroDataToUpdate hero_data_to_update;
    public ActualRecovery actual_recovery;

    public static UseItemResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<UseItemResponse>(jsonString);
    }
}

/// <summary>
/// The hero's new values after using an item.
/// </summary>
[System.Serializable]
public class HeroDataToUpdate
{
    public int stamina;
    public int health;
    public int mana;
    public int gold;
    public int baggage_taken;
}

/// <summary>
/// How much an item really restored, after the server capped it at the hero's maximums.
/// </summary>
[System.Serializable]
public class ActualRecovery
{
    public int health;
    public int stamina;
    public int mana;
}

/// <summary>
/// gold is the amount earned by the sale, not the new total.
/// </summary>
[System.Serializable]
public class SellItemResponse
{
    public bool success;
    public int quantity;
    public int gold;
    public string error_message;

    public static SellItemResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<SellItemResponse>(jsonString);
    }
}

/// <summary>
/// hero_item_id is the new marketplace listing's id.
/// </summary>
[System.Serializable]
public class PutMarketplaceResponse
{
    public bool success;
    public int hero_item_id;
    public int quantity;
    public string error_message;

    public static PutMarketplaceResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<PutMarketplaceResponse>(jsonString);
    }
}

/// <summary>
/// Reply of a purchase from an NPC shop.
/// </summary>
[System.Serializable]
public class PurchaseItemResponse
{
    public bool success;
    public string error_message;

    public static PurchaseItemResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<PurchaseItemResponse>(jsonString);
    }
}

/// <summary>
/// Reply of a marketplace purchase; hero_item_id is the buyer's stack that received the items.
/// </summary>
[System.Serializable]
public class BuyItemResponse
{
    public bool success;
    public int quantity_purchased;
    public int price_per_item;
    public int hero_item_id;
    public string error_message;

    public static BuyItemResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<BuyItemResponse>(jsonString);
    }
}

/// <summary>
/// Reply of withdrawing an own listing; hero_item_id is the stack the items went back to.
/// </summary>
[System.Serializable]
public class RevokeItemResponse
{
    public bool success;
    public int quantity;
    public int hero_item_id;
    public string error_message;

    public static RevokeItemResponse CreateFromJSON(string jsonString)
    {
        return JsonUtility.FromJson<RevokeItemResponse>(jsonString);
    }
}
