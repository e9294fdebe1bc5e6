// Stands in for the game's backend: the mines (read from the client's mine assets) and where they
// lie, the ores each hero finds in them, and the heroes' occupation levels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public partial class Hero
    {
        /// <summary>
        /// Mine guid -> the ores this hero finds there.
        /// </summary>
        public Dictionary<string, MineState> Mines = new Dictionary<string, MineState>();
    }

    public class OreSpot
    {
        public string ItemGuid;
        public int X, Y;
    }

    /// <summary>
    /// A hero's ores in one mine, drawn on the first visit and kept until mined or regenerated.
    /// Timestamp (unix seconds) is when an emptied mine fills again.
    /// </summary>
    public class MineState
    {
        public List<OreSpot> Ores = new List<OreSpot>();
        public int Total;
        public long Timestamp;
    }

    /// <summary>
    /// A mine asset and the tiles from (X0, Y0) to (X1, Y1) of its world that its ores lie on.
    /// </summary>
    public class MineInfo
    {
        public string Guid, ToolGuid, OccupationGuid, OccupationName;
        public int World, X0, Y0, X1, Y1, RegenMinutes;
        public int? ToolDurability;
        public List<(string item, int probability)> Ores = new List<(string, int)>();
        /// <summary>
        /// (occupation level, ores drawn), by rising level.
        /// </summary>
        public List<(int level, int total)> Levels = new List<(int, int)>();
    }

    public class Mines
    {
        /// <summary>
        /// Where the world scenes place the mines (host/WorldScene.Mining.cs): asset under
        /// ScriptableObjects/Locations/Mines, world id and tiles.
        /// </summary>
        private static readonly (string asset, int world, int x0, int y0, int x1, int y1)[] Tiles =
        {
            ("Yobos Mine", 5, 6, 2, 11, 4),
            ("Copper Pit", 4, 18, 14, 20, 16),
            ("Ruby Vein", 4, 14, 10, 14, 10),
        };

        /// <summary>
        /// Occupation experience per level: learning gives 1 (level 1), 100 reaches level 2.
        /// </summary>
        public const int ExperiencePerLevel = 100;

        public readonly Dictionary<string, MineInfo> ByGuid = new Dictionary<string, MineInfo>();
        /// <summary>
        /// Occupation guid -> name.
        /// </summary>
        public readonly Dictionary<string, string> Occupations = new Dictionary<string, string>();

        public static Mines Load(string resourcesRoot, Catalog catalog)
        {
            JsonElement Read(string asset) => JsonDocument.Parse(File.ReadAllText(Path.Combine(resourcesRoot, asset + ".json"))).RootElement;
            string GuidOf(JsonElement reference) => Read(reference.GetString()).GetProperty("guid").GetString();
            var mines = new Mines();
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Occupations"), "*.json"))
            {
                mines.Occupations[Read("ScriptableObjects/Occupations/" + Path.GetFileNameWithoutExtension(file)).GetProperty("guid").GetString()] =
                    Path.GetFileNameWithoutExtension(file);
            }
            foreach (var (asset, world, x0, y0, x1, y1) in Tiles)
            {
                var json = Read("ScriptableObjects/Locations/Mines/" + asset);
                var mine = new MineInfo
                {
                    Guid = json.GetProperty("guid").GetString(),
                    ToolGuid = GuidOf(json.GetProperty("tool")),
                    OccupationGuid = GuidOf(json.GetProperty("occupation")),
                    World = world, X0 = x0, Y0 = y0, X1 = x1, Y1 = y1,
                    RegenMinutes = json.GetProperty("regenTimeMinutes").GetInt32()
                };
                mine.OccupationName = mines.Occupations[mine.OccupationGuid];
                mine.ToolDurability = catalog.ItemByGuid(mine.ToolGuid).Durability;
                foreach (var ore in json.GetProperty("ores").EnumerateArray())
                    mine.Ores.Add((GuidOf(ore.GetProperty("ore")), ore.GetProperty("probability").GetInt32()));
                foreach (var level in json.GetProperty("occupationLevels").EnumerateArray())
                    mine.Levels.Add((level.GetProperty("level").GetInt32(), level.GetProperty("totalOresSpawned").GetInt32()));
                mine.Levels.Sort();
                mines.ByGuid[mine.Guid] = mine;
            }
            return mines;
        }

        /// <summary>
        /// 0 before the occupation is learned; then one level per ExperiencePerLevel.
        /// </summary>
        public static int Level(int experience) => experience <= 0 ? 0 : experience / ExperiencePerLevel + 1;

        /// <summary>
        /// The hero's ores in the mine, drawn now if the hero has none there yet.
        /// </summary>
        public static MineState Of(Hero hero, MineInfo mine)
        {
            if (!hero.Mines.TryGetValue(mine.Guid, out var ores)) ores = hero.Mines[mine.Guid] = Draw(hero, mine);
            return ores;
        }

        /// <summary>
        /// As many ores as the mine gives at the hero's occupation level, each on its own tile while
        /// tiles last, each of a kind drawn by the mine's probabilities.
        /// </summary>
        public static MineState Draw(Hero hero, MineInfo mine)
        {
            int level = Level(hero.Occupations.GetValueOrDefault(mine.OccupationGuid));
            int total = mine.Levels.LastOrDefault(l => l.level <= level, mine.Levels[0]).total;
            var tiles = new List<(int x, int y)>();
            for (int x = mine.X0; x <= mine.X1; x++)
                for (int y = mine.Y0; y <= mine.Y1; y++) tiles.Add((x, y));
            var shuffled = tiles.ToArray();
            Random.Shared.Shuffle(shuffled);
            var state = new MineState { Total = total };
            for (int i = 0; i < total; i++)
            {
                int roll = Random.Shared.Next(mine.Ores.Sum(o => o.probability));
                string item = mine.Ores.First(o => (roll -= o.probability) < 0).item;
                var (x, y) = shuffled[i % shuffled.Length];
                state.Ores.Add(new OreSpot { ItemGuid = item, X = x, Y = y });
            }
            return state;
        }
    }
}
