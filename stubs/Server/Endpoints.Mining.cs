// Stands in for the game's backend: loading a mine, mining ore, regenerating an emptied mine (free
// once its time is up, or at once for MM), and learning an occupation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static partial class Endpoints
    {
        /// <summary>
        /// What mining one ore costs and brings.
        /// </summary>
        public const int MiningStamina = 2, MiningExperience = 5, MiningOccupationExperience = 10;
        /// <summary>
        /// Wisdom points that learning an occupation costs.
        /// </summary>
        public const int OccupationCost = 3;

        private static void MapMining(WebApplication app, GameState state)
        {
            var mines = Mines.Load(Path.Combine(AppContext.BaseDirectory, "Resources"), state.Catalog);

            Get(app, state, "/mine/loadMine", (ctx, hero) =>
            {
                var mine = mines.ByGuid.GetValueOrDefault(Param(ctx, "id"));
                return mine == null ? new { success = false, errorMessage = "There is no such mine." } : LoadedMine(hero, mine, null);
            });

            // The ore on the hero's stored tile goes to its baggage.
            Post(app, state, "/mine/mineOre", (ctx, hero) =>
            {
                var mine = mines.ByGuid.GetValueOrDefault(Param(ctx, "id"));
                if (mine == null) return new { success = false, errorMessage = "There is no such mine." };
                var ores = Mines.Of(hero, mine);
                var ore = ores.Ores.FirstOrDefault(o => hero.World == mine.World && o.X == hero.X && o.Y == hero.Y);
                var tool = hero.Items.FirstOrDefault(i => i.ItemGuid == mine.ToolGuid && (i.Durability ?? 1) > 0);
                string refusal = tool == null ? $"You need a {state.Catalog.ItemByGuid(mine.ToolGuid).Name}."
                    : hero.Stamina < MiningStamina ? "You are too tired to mine."
                    : hero.BaggageTaken >= hero.BaggageMax + hero.BaggageExtra ? "Your baggage is full."
                    : ores.Ores.Count == 0 ? "The mine is exhausted."
                    : ore == null ? "There is no ore here." : null;
                if (refusal != null) return new { success = false, errorMessage = refusal };

                ores.Ores.Remove(ore);
                if (ores.Ores.Count == 0) ores.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + mine.RegenMinutes * 60;
                bool newStack = !hero.Items.Any(i => i.ItemGuid == ore.ItemGuid);
                state.AddItem(hero, state.Catalog.ItemByGuid(ore.ItemGuid), 1);
                var changes = new Dictionary<string, int> { [ore.ItemGuid] = 1 };
                hero.Stamina -= MiningStamina;
                bool consumed = tool.Durability != null && --tool.Durability == 0;
                if (consumed)
                {
                    tool.Durability = mine.ToolDurability;
                    GameState.TakeItem(hero, tool, 1);
                    changes[mine.ToolGuid] = -1;
                }
                object levelUp = null;
                if (hero.Occupations.TryGetValue(mine.OccupationGuid, out int experience))
                {
                    hero.Occupations[mine.OccupationGuid] = experience + MiningOccupationExperience;
                    int level = Mines.Level(experience + MiningOccupationExperience);
                    if (level > Mines.Level(experience)) levelUp = new { name = mine.OccupationName, level };
                }
                hero.GainExperience(MiningExperience);
                return new
                {
                    success = true, errorMessage = "",
                    minedOre = new { id = ore.ItemGuid, amount = 1, minedInFull = true },
                    mineStatus = Status(ores), heroData = MiningData(hero, mine),
                    expGained = MiningExperience, staminaUsed = MiningStamina,
                    inventoryChanges = changes, minedOreHeroItem = newStack ? GameState.Item(hero, hero.Items.Last(i => i.ItemGuid == ore.ItemGuid)) : null,
                    toolUsageInfo = new { toolConsumed = consumed, durabilityRemaining = consumed ? 0 : tool.Durability ?? 0 },
                    occupationLevelUp = levelUp
                };
            });

            Post(app, state, "/mine/regenerateOres", (ctx, hero) => Regenerate(mines, hero, Param(ctx, "id"), false));
            Post(app, state, "/mine/regenerateOresForMM", (ctx, hero) => Regenerate(mines, hero, Param(ctx, "id"), true));

            Post(app, state, "/hero/learnOccupation", (ctx, hero) =>
            {
                string id = Param(ctx, "occupation_id");
                string name = mines.Occupations.GetValueOrDefault(id);
                string refusal = name == null ? "There is no such occupation."
                    : hero.Occupations.ContainsKey(id) ? $"You already know {name}."
                    : hero.WisdomPoints < OccupationCost ? $"You need {OccupationCost} wisdom points to learn {name}." : null;
                if (refusal == null)
                {
                    hero.WisdomPoints -= OccupationCost;
                    hero.Occupations[id] = 1;
                }
                return new { success = refusal == null, message = refusal ?? "" };
            });
        }

        /// <summary>
        /// New ores in an emptied mine: free once its time is up, or at once for one MM per minute
        /// still to wait.
        /// </summary>
        private static object Regenerate(Mines mines, Hero hero, string id, bool forMM)
        {
            var mine = mines.ByGuid.GetValueOrDefault(id);
            if (mine == null) return new { success = false, errorMessage = "There is no such mine." };
            var ores = Mines.Of(hero, mine);
            long wait = Math.Max(0, ores.Timestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            int cost = forMM ? (int)((wait + 59) / 60) : 0;
            string refusal = ores.Ores.Count > 0 ? "The mine still has ores."
                : !forMM && wait > 0 ? $"New ores come in {(wait + 59) / 60} minutes."
                : hero.MM < cost ? "You don't have enough MM." : null;
            if (refusal == null)
            {
                hero.MM -= cost;
                hero.Mines[mine.Guid] = Mines.Draw(hero, mine);
            }
            return LoadedMine(hero, mine, refusal);
        }

        /// <summary>
        /// The LoadMineResponse: the hero's ores in the mine and its mining data, with the refusal if any.
        /// </summary>
        private static object LoadedMine(Hero hero, MineInfo mine, string refusal)
        {
            var ores = Mines.Of(hero, mine);
            return new
            {
                success = refusal == null, new_mm = hero.MM, errorMessage = refusal ?? "",
                mineStatus = Status(ores), heroData = MiningData(hero, mine),
                ores = ores.Ores.Select(o => new { id = o.ItemGuid, x = o.X, y = o.Y }).ToList()
            };
        }

        /// <summary>
        /// The timestamp is when an emptied mine fills again; 0 while ores are left.
        /// </summary>
        private static object Status(MineState ores)
        {
            return new { total = ores.Total, collected = ores.Total - ores.Ores.Count, timestamp = ores.Ores.Count == 0 ? ores.Timestamp : 0 };
        }

        /// <summary>
        /// The HeroDataMining: the mine's tool in the baggage, the occupation's progress.
        /// </summary>
        private static object MiningData(Hero hero, MineInfo mine)
        {
            var tools = hero.Items.Where(i => i.ItemGuid == mine.ToolGuid).ToList();
            int experience = hero.Occupations.GetValueOrDefault(mine.OccupationGuid), level = Mines.Level(experience);
            return new
            {
                toolCount = tools.Sum(i => i.Quantity),
                occupationExp = experience, occupationLevel = level,
                occupationExpCurrentLevel = Math.Max(0, level - 1) * Mines.ExperiencePerLevel,
                occupationExpNextLevel = level * Mines.ExperiencePerLevel,
                toolDurability = tools.FirstOrDefault()?.Durability ?? 0, toolDurabilityMax = mine.ToolDurability ?? 0,
                baggageTaken = hero.BaggageTaken
            };
        }
    }
}
