using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// South Yobos' shop, on tile (4, 8): a plain Location of kind Shop, which opens the shop
        /// panel. It has no class of its own, so it stands outside the Locations table, whose kind
        /// is the Location class.
        /// </summary>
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
