// Stands in for the game's backend: the marketplace, where heroes put items of their baggage up for
// sale at a price per item, buy from each other's listings and withdraw their own. Refusals answer
// { success: false, error_message }.
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static partial class Endpoints
    {
        private static void MapMarketplace(WebApplication app, GameState state)
        {
            // Every hero's listings (origin=marketplace); the client tells its own apart by hero_id.
            Get(app, state, "/baggage/show", (ctx, hero) =>
                state.Accounts.SelectMany(a => a.Hero.Listings.Select(l => new
                {
                    hero_item_id = l.Id, hero_id = a.Hero.Id, item_id = l.ItemGuid, quantity = l.Quantity, price = l.Price, durability = l.Durability
                })).ToList());

            Post(app, state, "/baggage/deal", (ctx, hero) =>
            {
                var stack = Stack(ctx, hero);
                int quantity = IntParam(ctx, "quantity"), price = IntParam(ctx, "price");
                if (stack == null || quantity < 1 || quantity > stack.Quantity) return Refusal("You don't have that many.");
                if (price < 1) return Refusal("The price must be at least 1 gold.");
                var listing = state.PutOnMarket(hero, stack, quantity, price);
                return new { success = true, error_message = "", hero_item_id = listing.Id, quantity };
            });

            Post(app, state, "/baggage/buy", (ctx, hero) =>
            {
                int id = IntParam(ctx, "baggage_item_id"), quantity = IntParam(ctx, "quantity");
                var seller = state.Accounts.Select(a => a.Hero).FirstOrDefault(h => h.Listings.Any(l => l.Id == id));
                var listing = seller?.Listings.First(l => l.Id == id);
                if (listing == null) return Refusal("This is no longer for sale.");
                if (seller == hero) return Refusal("You can't buy your own wares.");
                if (quantity < 1 || quantity > listing.Quantity) return Refusal("Not that many are for sale.");
                if (hero.Gold < quantity * listing.Price) return Refusal("Not enough gold.");
                if (hero.BaggageTaken + quantity > hero.BaggageMax + hero.BaggageExtra) return Refusal("No room in the baggage.");
                hero.Gold -= quantity * listing.Price;
                seller.Gold += quantity * listing.Price;
                var stack = state.TakeFromMarket(seller, listing, hero, quantity);
                return new { success = true, error_message = "", quantity_purchased = quantity, price_per_item = listing.Price, hero_item_id = stack.Id };
            });

            Post(app, state, "/baggage/revoke", (ctx, hero) =>
            {
                var listing = hero.Listings.FirstOrDefault(l => l.Id == IntParam(ctx, "baggage_item_id"));
                int quantity = IntParam(ctx, "quantity");
                if (listing == null || quantity < 1 || quantity > listing.Quantity) return Refusal("You don't have that many for sale.");
                var stack = state.TakeFromMarket(hero, listing, hero, quantity);
                return new { success = true, error_message = "", quantity, hero_item_id = stack.Id };
            });
        }
    }
}
