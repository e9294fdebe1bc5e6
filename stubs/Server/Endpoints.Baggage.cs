// Stands in for the game's backend: the baggage endpoints, buying from and selling to a shop, using,
// dropping and wearing items. Refusals answer { success: false, error_message }.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        private static void MapBaggage(WebApplication app, GameState state)
        {
            Post(app, state, "/baggage/purchase", (ctx, hero) =>
            {
                var item = state.Catalog.ItemByGuid(Param(ctx, "item_id"));
                int quantity = IntParam(ctx, "quantity");
                if (item == null || quantity < 1 || !state.Catalog.Prices.TryGetValue(item.Guid, out int price)) return Refusal("No shop sells this.");
                if (hero.Gold < price * quantity) return Refusal("Not enough gold.");
                if (hero.BaggageTaken + quantity > hero.BaggageMax + hero.BaggageExtra) return Refusal("No room in the baggage.");
                hero.Gold -= price * quantity;
                state.AddItem(hero, item, quantity);
                return new { success = true, error_message = "" };
            });

            Post(app, state, "/baggage/sell", (ctx, hero) =>
            {
                var stack = Stack(ctx, hero);
                int quantity = IntParam(ctx, "quantity");
                if (stack == null || quantity < 1 || quantity > stack.Quantity) return Refusal("You don't have that many.");
                int gold = quantity * state.SellPrice(stack.ItemGuid);
                hero.Gold += gold;
                GameState.TakeItem(hero, stack, quantity);
                return new { success = true, error_message = "", quantity, gold };
            });

            Post(app, state, "/baggage/drop", (ctx, hero) =>
            {
                var stack = Stack(ctx, hero);
                int quantity = IntParam(ctx, "quantity");
                if (stack == null || quantity < 1 || quantity > stack.Quantity) return Refusal("You don't have that many.");
                GameState.TakeItem(hero, stack, quantity);
                return new { success = true, error_message = "" };
            });

            // Recovers up to the hero's maximums and answers what was really recovered.
            Post(app, state, "/baggage/use", (ctx, hero) =>
            {
                var stack = Stack(ctx, hero);
                var item = stack == null ? null : state.Catalog.ItemByGuid(stack.ItemGuid);
                if (item == null || item.Kind != "ConsumableSO") return Refusal("This can't be used.");
                int health = Math.Max(0, Math.Min(item.Health, hero.MaxHealth - hero.Health));
                int stamina = Math.Max(0, Math.Min(item.Stamina, hero.MaxStamina - hero.Stamina));
                int mana = Math.Max(0, Math.Min(item.Mana, hero.MaxMana - hero.Mana));
                hero.Health += health;
                hero.Stamina += stamina;
                hero.Mana += mana;
                GameState.TakeItem(hero, stack, 1);
                return new
                {
                    success = true, error_message = "",
                    hero_data_to_update = new { stamina = hero.Stamina, health = hero.Health, mana = hero.Mana, gold = hero.Gold, baggage_taken = hero.BaggageTaken },
                    actual_recovery = new { health, stamina, mana }
                };
            });

            // state 1 wears an item of the baggage, 0 takes a worn one off.
            Post(app, state, "/baggage/equipHero", (ctx, hero) =>
            {
                int id = IntParam(ctx, "baggage_item_id");
                if (Param(ctx, "state") == "0")
                {
                    var worn = hero.Equipment.FirstOrDefault(i => i.Id == id);
                    if (worn == null) return Refusal("This item is not worn.");
                    GameState.TakeOff(hero, worn);
                    return new { success = true, error_message = "" };
                }
                var stack = Stack(ctx, hero);
                int typeId = stack == null ? 0 : state.Catalog.ItemByGuid(stack.ItemGuid).TypeId;
                if (typeId == 0) return Refusal("This can't be worn.");
                GameState.Wear(hero, stack, typeId);
                return new { success = true, error_message = "" };
            });

            Post(app, state, "/baggage/unEquipHeroAll", (ctx, hero) =>
            {
                foreach (var worn in hero.Equipment.ToList()) GameState.TakeOff(hero, worn);
                return new { success = true, error_message = "" };
            });
        }

        /// <summary>
        /// The baggage stack that baggage_item_id names, or null.
        /// </summary>
        private static HeroItem Stack(HttpContext ctx, Hero hero)
        {
            return hero.Items.FirstOrDefault(i => i.Id == IntParam(ctx, "baggage_item_id"));
        }

        private static object Refusal(string message)
        {
            return new { success = false, error_message = message };
        }
    }
}
