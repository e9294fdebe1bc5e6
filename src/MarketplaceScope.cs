/// <summary>
/// Marketplace list filter, in the scope dropdown's order. 0 shows both lists.
/// </summary>
public enum MarketplaceScope : ushort
{
    Selling = 1,
    ToBuy = 2
}
