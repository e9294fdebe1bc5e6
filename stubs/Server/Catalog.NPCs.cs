// Stands in for the game's backend: its NPC tables, read from the client's data assets: the enemy and
// monstrum types (a monstrum with its world, tile and inactive minutes), and for each world the
// enemies that roam it (WorldConfigSO.worldEnemies) and the tiles they may stand on (the world's
// accessible-positions file, beside Resources).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Server
{
    /// <summary>
    /// An enemy asset (EnemySO); its name is the file name.
    /// </summary>
    public class NpcType
    {
        public string Guid;
        public string Name;
        public int Level, Health, Stamina, Damage, Defence, ChanceToHit, ChanceToDodge;
    }

    /// <summary>
    /// A monstrum asset (MonstrumSO): it stands on its own tile of its world.
    /// </summary>
    public class MonstrumType : NpcType
    {
        public int WorldId, X, Y, MinInactive, MaxInactive;
    }

    public class WorldInfo
    {
        public int Id;
        public string SceneName;
        public readonly List<(NpcType type, int probability)> Enemies = new List<(NpcType, int)>();
        public readonly List<(int x, int y)> Tiles = new List<(int, int)>();
    }

    public partial class Catalog
    {
        public readonly Dictionary<string, NpcType> NpcTypes = new Dictionary<string, NpcType>();
        public readonly List<MonstrumType> MonstrumTypes = new List<MonstrumType>();
        public readonly Dictionary<int, WorldInfo> Worlds = new Dictionary<int, WorldInfo>();

        private void LoadNpcs(string resourcesRoot)
        {
            var byPath = new Dictionary<string, NpcType>();
            string npcs = Path.Combine(resourcesRoot, "ScriptableObjects", "Characters", "NPCs");
            foreach (var file in Directory.Exists(npcs) ? Directory.GetFiles(npcs, "*.json", SearchOption.AllDirectories) : new string[0])
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                string script = root.GetProperty("script").GetString();
                if (script != "EnemySO" && script != "MonstrumSO") continue;
                var type = script == "MonstrumSO"
                    ? new MonstrumType { WorldId = Int(root, "worldId"), X = Int(root, "x"), Y = Int(root, "y"),
                        MinInactive = Int(root, "minInactive"), MaxInactive = Int(root, "maxInactive") }
                    : new NpcType();
                type.Guid = root.GetProperty("guid").GetString();
                type.Name = root.TryGetProperty("name", out var name) ? name.GetString() : Path.GetFileNameWithoutExtension(file);
                type.Level = Int(root, "level");
                type.Health = Int(root, "health");
                type.Stamina = Int(root, "stamina");
                type.Damage = Int(root, "damage");
                type.Defence = Int(root, "defence");
                type.ChanceToHit = Int(root, "chanceToHit");
                type.ChanceToDodge = Int(root, "chanceToDodge");
                NpcTypes.Add(type.Guid, type);
                if (type is MonstrumType monstrum) MonstrumTypes.Add(monstrum);
                string path = Path.GetRelativePath(resourcesRoot, file).Replace('\\', '/');
                byPath.Add(path.Substring(0, path.Length - ".json".Length), type);
            }

            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Worlds"), "*.json"))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                var world = new WorldInfo { Id = Int(root, "worldId"), SceneName = root.GetProperty("sceneName").GetString() };
                if (root.TryGetProperty("worldEnemies", out var enemies))
                {
                    foreach (var enemy in enemies.EnumerateArray())
                        world.Enemies.Add((byPath[enemy.GetProperty("enemySO").GetString()], Int(enemy, "probability")));
                }
                string tiles = Path.Combine(resourcesRoot, "..", "Assets", "AccessiblePositions", world.SceneName + ".json");
                if (File.Exists(tiles))
                {
                    using var positions = JsonDocument.Parse(File.ReadAllText(tiles));
                    foreach (var tile in positions.RootElement.GetProperty("accessiblePositions").EnumerateArray())
                        world.Tiles.Add((Int(tile, "x"), Int(tile, "y")));
                }
                Worlds.Add(world.Id, world);
            }
        }

        private static int Int(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out var value) ? value.GetInt32() : 0;
        }
    }
}
