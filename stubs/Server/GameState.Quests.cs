// Stands in for the game's backend: a hero's quests, what may be taken, the items Bring steps take
// and the rewards of steps and quests.
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class GameState
    {
        /// <summary>
        /// The profession and stats quests ask for, in QuestInfo.RequiredStats' order: the stand-in
        /// keeps none of them, so a hero has 0 of each.
        /// </summary>
        public static int[] QuestStats(Hero hero)
        {
            return new int[5];
        }

        /// <summary>
        /// A hero may take a quest from its level on, with the stats it asks for.
        /// </summary>
        public static bool MayTake(Hero hero, QuestInfo quest)
        {
            return hero.Level >= quest.RequiredLevel && quest.RequiredStats.Zip(QuestStats(hero)).All(s => s.First <= s.Second);
        }

        /// <summary>
        /// Whether the hero brought what the step's Bring objectives ask for (a step without them
        /// asks for nothing).
        /// </summary>
        public static bool Delivered(QuestInfo quest, QuestProgress progress)
        {
            return progress.Delivered || quest.Steps[progress.Step].Brings.Count == 0;
        }

        /// <summary>
        /// Takes the items of the step's Bring objectives from the baggage, once; null when the hero
        /// lacks some, else what was taken.
        /// </summary>
        public static List<(string item, int quantity)> TakeQuestItems(Hero hero, QuestInfo quest, QuestProgress progress)
        {
            if (Delivered(quest, progress)) return new List<(string, int)>();
            var brings = quest.Steps[progress.Step].Brings;
            if (brings.Any(b => hero.Items.Where(i => i.ItemGuid == b.item).Sum(i => i.Quantity) < b.quantity)) return null;
            foreach (var (item, quantity) in brings)
            {
                int left = quantity;
                foreach (var stack in hero.Items.Where(i => i.ItemGuid == item).ToList())
                {
                    int taken = System.Math.Min(left, stack.Quantity);
                    TakeItem(hero, stack, taken);
                    left -= taken;
                }
            }
            progress.Delivered = true;
            return brings;
        }

        /// <summary>
        /// Gives the experience, gold and item of a reward; the items given.
        /// </summary>
        public List<(string item, int quantity)> GiveReward(Hero hero, QuestRewardInfo reward)
        {
            hero.GainExperience(reward.Experience);
            hero.Gold += reward.Gold;
            if (reward.Item == null) return new List<(string, int)>();
            AddItem(hero, Catalog.ItemByGuid(reward.Item), reward.Quantity);
            return new List<(string, int)> { (reward.Item, reward.Quantity) };
        }

        /// <summary>
        /// The reward in words, e.g. "20 XP, 10 gold, Health Potion"; null for none.
        /// </summary>
        public string RewardText(QuestRewardInfo reward)
        {
            var parts = new List<string>();
            if (reward.Experience > 0) parts.Add(reward.Experience + " XP");
            if (reward.Gold > 0) parts.Add(reward.Gold + " gold");
            if (reward.Item != null) parts.Add(Catalog.ItemByGuid(reward.Item).Name);
            return parts.Count == 0 ? null : string.Join(", ", parts);
        }
    }
}
