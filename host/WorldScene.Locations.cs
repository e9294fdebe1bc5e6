using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// The locations of each world scene, by scene name: object name, kind, asset (under
        /// ScriptableObjects/Locations) and tile. Passages, ports and banks have a Location class of
        /// their own; shops, marketplaces and workshops are plain Locations of their kind. The server
        /// stand-in places passages and ports on the same tiles (GameState.Locations.cs). The exit's
        /// name carries the "%Exit" mark that AdminWorldTeleportHelper looks for.
        /// </summary>
        private static readonly Dictionary<string, (string name, LocationType kind, string asset, int x, int y)[]> Locations = new()
        {
            ["SouthYobos"] = new[]
            {
                ("%Exit Road to Naggaroe's Landing", LocationType.Passage, "Passages/Road to Naggaroe's Landing", 2, 2),
                ("Hidden Path", LocationType.Passage, "Passages/Hidden Path", 9, 5),
                ("Old Mine Gate", LocationType.Passage, "Passages/Old Mine Gate", 11, 8),
                ("South Yobos Port", LocationType.Port, "Ports/South Yobos Port", 10, 2),
                ("South Yobos Bank", LocationType.Bank, "Banks/South Yobos Bank", 6, 6),
                ("Yobos Mine Entrance", LocationType.Passage, "Passages/Yobos Mine Entrance", 13, 2),
                ("South Yobos Shop", LocationType.Shop, "Shops/South Yobos Shop", 4, 8),
                ("South Yobos Marketplace", LocationType.Marketplace, "Marketplaces/South Yobos Marketplace", 6, 10),
                ("South Yobos Workshop", LocationType.Production, "Production/South Yobos Workshop", 9, 10),
            },
            ["NaggaroesLanding"] = new[]
            {
                ("%Exit Road to South Yobos", LocationType.Passage, "Passages/Road to South Yobos", 3, 3),
                ("Cliff Path", LocationType.Passage, "Passages/Cliff Path", 9, 5),
                ("Temple Stairs", LocationType.Passage, "Passages/Temple Stairs", 11, 8),
                ("Naggaroe's Landing Port", LocationType.Port, "Ports/Naggaroe's Landing Port", 8, 2),
                ("Naggaroe's Landing Bank", LocationType.Bank, "Banks/Naggaroe's Landing Bank", 6, 6),
            },
            ["YobosMine"] = new[]
            {
                ("%Exit Mine Exit", LocationType.Passage, "Passages/Mine Exit", 3, 3),
            },
        };

        /// <summary>The world's locations as direct children of its LocationsWrapper.</summary>
        private static void AddLocations(WorldConfigSO config, Transform wrapper)
        {
            if (!Locations.TryGetValue(config.sceneName, out var locations)) return;
            foreach (var (name, kind, asset, x, y) in locations)
            {
                GameObject go = Make.Obj(name, wrapper);
                go.transform.position = new Vector3(x, y, 0);
                Location location = (Location)go.AddComponent(kind switch
                {
                    LocationType.Passage => typeof(Passage),
                    LocationType.Port => typeof(Port),
                    LocationType.Bank => typeof(Bank),
                    _ => typeof(Location)
                });
                location.type = kind;
                location.locationSO = Resources.Load<LocationSO>("ScriptableObjects/Locations/" + asset);
            }
        }
    }
}
