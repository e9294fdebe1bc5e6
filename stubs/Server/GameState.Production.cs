// Stands in for the game's backend: the production lines (read from the client's production line
// assets) and each hero's production queue.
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
        /// What the hero has in production, in the order it was started.
        /// </summary>
        public List<Production> ProductionQueue = new List<Production>();
    }

    /// <summary>
    /// One entry of a hero's production queue.
    /// </summary>
    public class Production
    {
        public int Id;
        public string ItemGuid;
        public int Quantity;
        /// <summary>
        /// Unix time (seconds) when it is ready.
        /// </summary>
        public long ReadyAt;

        public int SecondsLeft => (int)Math.Max(0, ReadyAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    /// <summary>
    /// A production line: what it makes from what, and how long it takes.
    /// </summary>
    public class ProductionLine
    {
        public string ItemGuid;
        public int Quantity, HeroExp, Seconds;
        /// <summary>
        /// Item guid and quantity of each ingredient.
        /// </summary>
        public List<(string guid, int quantity)> Ingredients = new List<(string, int)>();

        /// <summary>
        /// The lines under ScriptableObjects/Production Lines, by the guid of the item each makes.
        /// A line's productionTime counts game minutes, and the game clock (DayNight) runs one game
        /// minute a real second.
        /// </summary>
        public static Dictionary<string, ProductionLine> Load(string resourcesRoot, Catalog catalog)
        {
            string Guid(JsonElement asset) => catalog.ItemsByName[Path.GetFileName(asset.GetString())].Guid;
            var lines = new Dictionary<string, ProductionLine>();
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Production Lines"), "*.json"))
            {
                var root = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
                // The product sits in the field its producedType names, e.g. produced_Tool.
                var line = new ProductionLine
                {
                    ItemGuid = Guid(root.GetProperty("produced_" + root.GetProperty("producedType").GetString())),
                    Quantity = root.GetProperty("producedQuantity").GetInt32(),
                    HeroExp = root.GetProperty("heroExp").GetInt32(),
                    Seconds = root.GetProperty("productionTime").GetInt32()
                };
                for (int i = 1; i <= 3; i++)
                {
                    if (root.TryGetProperty("ingredient" + i, out var ingredient))
                        line.Ingredients.Add((Guid(ingredient), root.GetProperty("ingredient" + i + "Quantity").GetInt32()));
                }
                lines[line.ItemGuid] = line;
            }
            return lines;
        }
    }

    public partial class GameState
    {
        private int nextProductionId = 1;

        /// <summary>
        /// Takes the line's ingredients and queues its product, ready once the line's time passes.
        /// </summary>
        public Production StartProduction(Hero hero, ProductionLine line)
        {
            foreach (var (guid, quantity) in line.Ingredients)
                TakeItem(hero, hero.Items.First(i => i.ItemGuid == guid), quantity);
            var production = new Production
            {
                Id = nextProductionId++, ItemGuid = line.ItemGuid, Quantity = line.Quantity,
                ReadyAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + line.Seconds
            };
            hero.ProductionQueue.Add(production);
            return production;
        }

        /// <summary>
        /// Moves a production's product into the baggage; returns the stack it went to.
        /// </summary>
        public HeroItem Deliver(Hero hero, Production production)
        {
            hero.ProductionQueue.Remove(production);
            AddItem(hero, Catalog.ItemByGuid(production.ItemGuid), production.Quantity);
            // A stackable item has one stack; one that wears out gets a new stack, the last.
            return hero.Items.Last(i => i.ItemGuid == production.ItemGuid);
        }
    }
}
