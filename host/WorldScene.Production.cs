using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// South Yobos' workshop, on tile (9, 10): a plain Location of kind Production, which opens
        /// the production panel.
        /// </summary>
        private static void AddProduction(WorldConfigSO config, Transform wrapper)
        {
            if (config.sceneName != "SouthYobos") return;
            Location workshop = Make.Obj("South Yobos Workshop", wrapper).AddComponent<Location>();
            workshop.transform.position = new Vector3(9, 10, 0);
            workshop.type = LocationType.Production;
            workshop.locationSO = Resources.Load<LocationSO>("ScriptableObjects/Locations/Production/South Yobos Workshop");
        }
    }
}
