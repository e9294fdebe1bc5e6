/// <summary>
/// One stack of an item: in the hero's baggage, or a marketplace listing (then price is the price
/// per item and hero_id the seller). Public fields, since JsonUtility reads it too (JsonHelper).
/// </summary>
[System.Serializable]
public class HeroItem
{
    /// <summary>
    /// The stack's own id, also used as baggage_item_id in requests.
    /// </summary>
    public int hero_item_id;
    public int hero_id;
    /// <summary>
    /// The item's guid (ItemSO.guid).
    /// </summary>
    public string item_id;
    public int quantity;
    /// <summary>
    /// Price per item of a listing; 0 when the stack is not for sale. Not nullable: listings are
    /// read with JsonUtility (JsonHelper), which skips nullable fields.
    /// </summary>
    public int price;
    /// <summary>
    /// Null for items that do not wear out.
    /// </summary>
    public int? durability;

    /// <summary>
    /// The price, never below 0.
    /// </summary>
    public int GetSafePrice()
    {
        return price < 0 ? 0 : price;
    }
}
