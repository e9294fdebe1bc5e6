using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// South Yobos' marketplace, on tile (6, 10): a plain Location of kind Marketplace, which
        /// opens the marketplace panel.
        /// </summary>
        private static void AddMarketplace(WorldConfigSO config, Transform wrapper)
        {
            if (config.sceneName != "SouthYobos") return;
            Location marketplace = Make.Obj("South Yobos Marketplace", wrapper).AddComponent<Location>();
            marketplace.transform.position = new Vector3(6, 10, 0);
            marketplace.type = LocationType.Marketplace;
            marketplace.locationSO = Resources.Load<LocationSO>("ScriptableObjects/Locations/Marketplaces/South Yobos Marketplace");
        }
    }
}
