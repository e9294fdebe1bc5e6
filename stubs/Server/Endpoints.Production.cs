// Stands in for the game's backend: the production queue, starting production, speeding it up with
// MM and collecting the product. Refusals answer { success: false, message }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        /// <summary>
        /// How many productions a hero's queue holds at once.
        /// </summary>
        public const int ProductionQueueCapacity = 3;

        private static void MapProduction(WebApplication app, GameState state)
        {
            var lines = ProductionLine.Load(Path.Combine(AppContext.BaseDirectory, "Resources"), state.Catalog);

            Get(app, state, "/production/production-queue", (ctx, hero) => new
            {
                queue = hero.ProductionQueue.Select(QueueItem).ToList(),
                queue_capacity = ProductionQueueCapacity
            });

            // The hero gains the line's experience when it starts.
            Post(app, state, "/production/start-production", (ctx, hero) =>
            {
                var line = lines.GetValueOrDefault(Param(ctx, "item_id"));
                string refusal = line == null ? "Nothing is made of this."
                    : hero.ProductionQueue.Count >= ProductionQueueCapacity ? "Your production queue is full."
                    : line.Ingredients.Any(i => (hero.Items.FirstOrDefault(s => s.ItemGuid == i.guid)?.Quantity ?? 0) < i.quantity)
                        ? "You don't have the ingredients." : null;
                if (refusal != null) return new { success = false, message = refusal };
                var production = state.StartProduction(hero, line);
                hero.GainExperience(line.HeroExp);
                return new { success = true, message = "", producedItem = QueueItem(production), baggage_taken = hero.BaggageTaken };
            });

            // One MM per started minute still to wait, as the client prices it; the product is
            // delivered at once.
            Post(app, state, "/production/speed-up-production", (ctx, hero) =>
            {
                var production = Queued(ctx, hero);
                int cost = production == null ? 0 : (production.SecondsLeft + 59) / 60;
                string refusal = production == null ? "There is no such production."
                    : hero.MM < cost ? $"You need {cost} MM." : null;
                if (refusal != null) return new { success = false, message = refusal };
                hero.MM -= cost;
                return Delivered(state, hero, production);
            });

            Post(app, state, "/production/collect-produced", (ctx, hero) =>
            {
                var production = Queued(ctx, hero);
                string refusal = production == null ? "There is no such production."
                    : production.SecondsLeft > 0 ? "It is not ready yet." : null;
                if (refusal != null) return new { success = false, message = refusal };
                return Delivered(state, hero, production);
            });
        }

        /// <summary>
        /// The queue entry that produced_item_id names, or null.
        /// </summary>
        private static Production Queued(HttpContext ctx, Hero hero)
        {
            return hero.ProductionQueue.FirstOrDefault(p => p.Id == IntParam(ctx, "produced_item_id"));
        }

        private static object QueueItem(Production p)
        {
            return new { id = p.Id, item_id = p.ItemGuid, quantity = p.Quantity, ready_in_seconds = p.SecondsLeft };
        }

        private static object Delivered(GameState state, Hero hero, Production production)
        {
            var stack = state.Deliver(hero, production);
            return new
            {
                success = true, speedup_success = false, message = "", quantity = production.Quantity, new_mm = hero.MM,
                baggage_taken = hero.BaggageTaken, heroItem = GameState.Item(hero, stack)
            };
        }
    }
}
