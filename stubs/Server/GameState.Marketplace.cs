// Stands in for the game's backend: the heroes' listings on the marketplace.
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class Hero
    {
        /// <summary>
        /// The hero's items up for sale, out of the baggage.
        /// </summary>
        public List<Listing> Listings = new List<Listing>();
    }

    /// <summary>
    /// A stack on the marketplace; its id comes from the same count as the baggage stacks'.
    /// </summary>
    public class Listing : HeroItem
    {
        /// <summary>
        /// Gold per item.
        /// </summary>
        public int Price;
    }

    public partial class GameState
    {
        /// <summary>
        /// Moves quantity of the stack onto the market: onto the hero's listing of that item at that
        /// price, or a new one. Items that wear out get a listing of their own.
        /// </summary>
        public Listing PutOnMarket(Hero hero, HeroItem stack, int quantity, int price)
        {
            var listing = stack.Durability == null ? hero.Listings.FirstOrDefault(l => l.ItemGuid == stack.ItemGuid && l.Price == price) : null;
            if (listing == null)
            {
                listing = new Listing { Id = nextHeroItemId++, ItemGuid = stack.ItemGuid, Durability = stack.Durability, Price = price };
                hero.Listings.Add(listing);
            }
            listing.Quantity += quantity;
            TakeItem(hero, stack, quantity);
            return listing;
        }

        /// <summary>
        /// Moves quantity of the seller's listing into the baggage of the hero (the buyer, or the
        /// seller withdrawing it) and answers the stack it went to; an emptied listing leaves the market.
        /// </summary>
        public HeroItem TakeFromMarket(Hero seller, Listing listing, Hero hero, int quantity)
        {
            listing.Quantity -= quantity;
            if (listing.Quantity == 0) seller.Listings.Remove(listing);
            var stack = AddItem(hero, Catalog.ItemByGuid(listing.ItemGuid), quantity);
            if (listing.Durability != null) stack.Durability = listing.Durability;
            return stack;
        }
    }
}
