using UnityEngine;

/// <summary>
/// An entry point on the map, a direct child of the "LocationsWrapper" object. The hero enters it
/// by standing on its exact position (Hero.checkForLocationFound). Passage, Port and Bank open
/// their own panels; the base opens the shop, marketplace and production panels and only warns
/// for types that have no panel.
/// </summary>
public class Location : MonoBehaviour
{
    public LocationType type;
    public LocationSO locationSO;

    public virtual void loadLocation()
    {
        switch (type)
        {
            case LocationType.Shop:
                // The panel hides itself by deactivating, so inactive objects are searched too.
                FindObjectOfType<ShopCtrl>(true).loadLocation(this);
                break;
            case LocationType.Marketplace:
                // The panel deactivates itself in Start, so inactive objects are searched too.
                FindObjectOfType<MarketplaceCtrl>(true).LoadMarketplace();
                break;
            case LocationType.Production:
                // The panel hides itself by deactivating, so inactive objects are searched too.
                FindObjectOfType<ProductionCtrl>(true).loadLocation(this);
                break;
            default:
                Debug.LogWarning($"[Location] No panel to open for {type} location '{name}'");
                break;
        }
    }
}
