// Stands in for the game's backend: its content tables, read from the client's own data assets
// (src/Resources, copied next to the binaries) so that the ids (guids) agree on both sides.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// The equipment type id (see HeroItem.TypeId) of a weapon or armour; 0 for what is not worn.
        /// </summary>
        public int TypeId;
        /// <summary>
        /// What a consumable gives back when used.
        /// </summary>
        public int Health, Stamina, Mana;
    }

    public partial class Catalog
    {
        public readonly Dictionary<string, ItemInfo> ItemsByName = new Dictionary<string, ItemInfo>();
        /// <summary>
        /// Item guid -> the lowest price a shop (ScriptableObjects/Locations/Shops) sells it at.
        /// </summary>
        public readonly Dictionary<string, int> Prices = new Dictionary<string, int>();

        /// <summary>
        /// Equipment type ids of the weapon and armour types the client files (HeroEquipment):
        /// 18 one-handed, 19..21 two-handed, then head, chest, hands, legs and feet.
        /// </summary>
        private static readonly Dictionary<string, int> TypeIds = new Dictionary<string, int>
        {
            ["one_handed"] = 18, ["two_handed"] = 19, ["range"] = 20, ["wands"] = 21,
            ["helmet"] = 22, ["breastplate"] = 25, ["gloves"] = 26, ["greaves"] = 27, ["boots"] = 28
        };

        public ItemInfo ItemByGuid(string guid)
        {
            return ItemsByName.Values.FirstOrDefault(item => item.Guid == guid);
        }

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
                if ((item.Kind == "WeaponSO" || item.Kind == "ArmourSO") && TypeIds.TryGetValue(root.GetProperty("type").GetString(), out int typeId))
                {
                    item.TypeId = typeId;
                }
                if (item.Kind == "ConsumableSO")
                {
                    var model = root.GetProperty("model");
                    item.Health = model.GetProperty("healthRecovery").GetInt32();
                    item.Stamina = model.GetProperty("staminaRecovery").GetInt32();
                    item.Mana = model.GetProperty("manaRecovery").GetInt32();
                }
                catalog.ItemsByName.Add(item.Name, item);
            }
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Locations", "Shops"), "*.json"))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                // Each entry holds its item in the field its itemType names, e.g. item_Weapon.
                foreach (var entry in doc.RootElement.GetProperty("availableItems").EnumerateArray())
                {
                    string path = entry.GetProperty("item_" + entry.GetProperty("itemType").GetString()).GetString();
                    string guid = catalog.ItemsByName[Path.GetFileName(path)].Guid;
                    int price = entry.GetProperty("price").GetInt32();
                    catalog.Prices[guid] = catalog.Prices.TryGetValue(guid, out int other) ? Math.Min(other, price) : price;
                }
            }
            catalog.LoadNpcs(resourcesRoot);
            catalog.LoadQuests(resourcesRoot);
            return catalog;
        }
    }
}
