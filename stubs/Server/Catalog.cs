// Stands in for the game's backend: its content tables, read from the client's own data assets
// (src/Resources, copied next to the binaries) so that the ids (guids) agree on both sides.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Server
{
    /// <summary>
    /// An item asset: its name is the file name, kind the asset class (e.g. "ConsumableSO").
    /// </summary>
    public class ItemInfo
    {
        public string Name;
        public string Kind;
        public string Guid;
        /// <summary>
        /// A tool's durability when new; null for items that do not wear out.
        /// </summary>
        public int? Durability;
    }

    public partial class Catalog
    {
        public readonly Dictionary<string, ItemInfo> ItemsByName = new Dictionary<string, ItemInfo>();

        public static Catalog Load(string resourcesRoot)
        {
            var catalog = new Catalog();
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Items"), "*.json", SearchOption.AllDirectories))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                var item = new ItemInfo
                {
                    Name = Path.GetFileNameWithoutExtension(file),
                    Kind = root.GetProperty("script").GetString(),
                    Guid = root.GetProperty("guid").GetString()
                };
                if (item.Kind == "ToolSO" && root.TryGetProperty("durability", out var durability))
                {
                    item.Durability = durability.GetInt32();
                }
                catalog.ItemsByName.Add(item.Name, item);
            }
            catalog.LoadNpcs(resourcesRoot);
            return catalog;
        }
    }
}
