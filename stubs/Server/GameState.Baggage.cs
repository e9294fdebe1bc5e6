// Stands in for the game's backend: what goes into and out of a hero's baggage and equipment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class GameState
    {
        /// <summary>
        /// Adds to the hero's stack of that item; items that wear out or are worn get a stack of
        /// their own. Answers the stack.
        /// </summary>
        public HeroItem AddItem(Hero hero, ItemInfo item, int quantity)
        {
            var stack = item.Durability == null && item.TypeId == 0 ? hero.Items.FirstOrDefault(i => i.ItemGuid == item.Guid) : null;
            if (stack != null)
            {
                stack.Quantity += quantity;
                return stack;
            }
            stack = new HeroItem { Id = nextHeroItemId++, ItemGuid = item.Guid, Quantity = quantity, Durability = item.Durability };
            hero.Items.Add(stack);
            return stack;
        }

        /// <summary>
        /// Takes quantity off the stack; an emptied stack leaves the baggage.
        /// </summary>
        public static void TakeItem(Hero hero, HeroItem stack, int quantity)
        {
            stack.Quantity -= quantity;
            if (stack.Quantity == 0) hero.Items.Remove(stack);
        }

        /// <summary>
        /// Wears the stack, taking off what held its places first; it leaves the baggage.
        /// </summary>
        public static void Wear(Hero hero, HeroItem stack, int typeId)
        {
            foreach (var worn in hero.Equipment.Where(w => Places(w.TypeId).Intersect(Places(typeId)).Any()).ToList())
            {
                TakeOff(hero, worn);
            }
            hero.Items.Remove(stack);
            stack.TypeId = typeId;
            hero.Equipment.Add(stack);
        }

        /// <summary>
        /// Puts a worn item back into the baggage.
        /// </summary>
        public static void TakeOff(Hero hero, HeroItem worn)
        {
            hero.Equipment.Remove(worn);
            worn.TypeId = 0;
            hero.Items.Add(worn);
        }

        /// <summary>
        /// What a shop pays for one item: half its shop price, at least 1 gold.
        /// </summary>
        public int SellPrice(string guid)
        {
            return Math.Max(1, Catalog.Prices.GetValueOrDefault(guid) / 2);
        }

        /// <summary>
        /// The places an equipment type holds: a weapon the hand (18), a two-handed one (19..21)
        /// the shield's place (24) too.
        /// </summary>
        private static int[] Places(int typeId)
        {
            if (typeId >= 19 && typeId <= 21) return new[] { 18, 24 };
            return new[] { typeId };
        }
    }
}
