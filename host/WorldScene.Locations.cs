using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class WorldScene
    {
        /// <summary>
        /// The locations of each world scene, by scene name: object name, kind, asset (under
        /// ScriptableObjects/Locations) and tile. The server stand-in places passages and ports on
        /// the same tiles (GameState.Locations.cs). The exit's name carries the "%Exit" mark that
        /// AdminWorldTeleportHelper looks for.
        /// </summary>
        private static readonly Dictionary<string, (string name, Type kind, string asset, int x, int y)[]> Locations = new()
        {
            ["SouthYobos"] = new[]
            {
                ("%Exit Road to Naggaroe's Landing", typeof(Passage), "Passages/Road to Naggaroe's Landing", 2, 2),
                ("Hidden Path", typeof(Passage), "Passages/Hidden Path", 9, 5),
                ("Old Mine Gate", typeof(Passage), "Passages/Old Mine Gate", 11, 8),
                ("South Yobos Port", typeof(Port), "Ports/South Yobos Port", 10, 2),
                ("South Yobos Bank", typeof(Bank), "Banks/South Yobos Bank", 6, 6),
                ("Yobos Mine Entrance", typeof(Passage), "Passages/Yobos Mine Entrance", 13, 2),
            },
            ["NaggaroesLanding"] = new[]
            {
                ("%Exit Road to South Yobos", typeof(Passage), "Passages/Road to South Yobos", 3, 3),
                ("Cliff Path", typeof(Passage), "Passages/Cliff Path", 9, 5),
                ("Temple Stairs", typeof(Passage), "Passages/Temple Stairs", 11, 8),
                ("Naggaroe's Landing Port", typeof(Port), "Ports/Naggaroe's Landing Port", 8, 2),
                ("Naggaroe's Landing Bank", typeof(Bank), "Banks/Naggaroe's Landing Bank", 6, 6),
            },
            ["YobosMine"] = new[]
            {
                ("%Exit Mine Exit", typeof(Passage), "Passages/Mine Exit", 3, 3),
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
                Location location = (Location)go.AddComponent(kind);
                location.type = Enum.Parse<LocationType>(kind.Name);
                location.locationSO = Resources.Load<LocationSO>("ScriptableObjects/Locations/" + asset);
            }
        }
    }
}
