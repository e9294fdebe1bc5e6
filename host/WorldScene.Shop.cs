using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>South Yobos' shop, on tile (4, 8): a Location of kind Shop that opens the shop panel.</summary>
        private static void AddShop(WorldConfigSO config, Transform wrapper)
        {
            if (config.sceneName != "SouthYobos") return;
            Location shop = Make.Obj("South Yobos Shop", wrapper).AddComponent<Location>();
            shop.transform.position = new Vector3(4, 8, 0);
            shop.type = LocationType.Shop;
            shop.locationSO = Resources.Load<LocationSO>("ScriptableObjects/Locations/Shops/South Yobos Shop");
        }
    }
}
