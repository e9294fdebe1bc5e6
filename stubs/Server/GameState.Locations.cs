// Stands in for the game's backend: where the passages and ports stand, the sea routes between
// them (read from the client's location assets), and each hero's bank savings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public partial class Hero
    {
        public int Bank;

        /// <summary>
        /// Ends a sea journey whose arrival time has passed (the hero already stands at the
        /// destination port); returns the hero.
        /// </summary>
        public Hero Landed()
        {
            if (OccupiedWith == "journey" && DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= OccupationFinish)
            {
                OccupiedWith = "";
                OccupationStart = OccupationFinish = 0;
            }
            return this;
        }
    }

    /// <summary>
    /// A passage on the map and where it leads.
    /// </summary>
    public class PassageInfo
    {
        public int World, X, Y, ToWorld, ToX, ToY, Level;
    }

    /// <summary>
    /// A sea route, by its PortConnectionSO guid, with the tile of its destination port.
    /// </summary>
    public class SeaRoute
    {
        public int ToWorld, ToX, ToY, Seconds, Cost, Level;
    }

    public class Places
    {
        /// <summary>
        /// Where the world scenes place the passages and ports (host/WorldScene.Locations.cs):
        /// asset under ScriptableObjects/Locations, world id and tile.
        /// </summary>
        private static readonly (string asset, int world, int x, int y)[] Tiles =
        {
            ("Passages/Road to Naggaroe's Landing", 4, 2, 2),
            ("Passages/Hidden Path", 4, 9, 5),
            ("Passages/Old Mine Gate", 4, 11, 8),
            ("Ports/South Yobos Port", 4, 10, 2),
            ("Passages/Yobos Mine Entrance", 4, 13, 2),
            ("Passages/Mine Exit", 5, 3, 3),
            ("Passages/Road to South Yobos", 1, 3, 3),
            ("Passages/Cliff Path", 1, 9, 5),
            ("Passages/Temple Stairs", 1, 11, 8),
            ("Ports/Naggaroe's Landing Port", 1, 8, 2),
        };

        public readonly List<PassageInfo> Passages = new List<PassageInfo>();
        public readonly Dictionary<string, SeaRoute> Routes = new Dictionary<string, SeaRoute>();

        public static Places Load(string resourcesRoot)
        {
            string root = Path.Combine(resourcesRoot, "ScriptableObjects", "Locations");
            JsonElement Read(string asset) => JsonDocument.Parse(File.ReadAllText(Path.Combine(root, asset + ".json"))).RootElement;
            var places = new Places();
            foreach (var (asset, world, x, y) in Tiles.Where(t => t.asset.StartsWith("Passages/")))
            {
                var passage = Read(asset);
                places.Passages.Add(new PassageInfo
                {
                    World = world, X = x, Y = y,
                    ToWorld = passage.GetProperty("leadsToWorld").GetInt32(),
                    ToX = passage.GetProperty("leadsToCoordX").GetInt32(),
                    ToY = passage.GetProperty("leadsToCoordY").GetInt32(),
                    Level = passage.GetProperty("levelRequirement").GetInt32()
                });
            }
            foreach (var file in Directory.GetFiles(Path.Combine(root, "Port Connections"), "*.json"))
            {
                var route = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
                string destination = route.GetProperty("_destinationPort").GetString().Substring("ScriptableObjects/Locations/".Length);
                var port = Tiles.First(t => t.asset == destination);
                places.Routes[route.GetProperty("guid").GetString()] = new SeaRoute
                {
                    ToWorld = port.world, ToX = port.x, ToY = port.y,
                    Seconds = route.GetProperty("_travelTimeInSeconds").GetInt32(),
                    Cost = route.GetProperty("_cost").GetInt32(),
                    Level = route.GetProperty("_levelRequirement").GetInt32()
                };
            }
            return places;
        }
    }
}
