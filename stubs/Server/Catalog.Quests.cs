// Stands in for the game's backend: its quest tables, read from the client's quest assets
// (ScriptableObjects/Quests): what a hero needs to take a quest, the items its Bring steps take and
// the rewards of its steps and of the quest.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public class QuestInfo
    {
        /// <summary>
        /// The quest's number on the server; QuestId is the client's QuestSO.questID.
        /// </summary>
        public int Id;
        public string QuestId;
        public string Title;
        public int RequiredLevel;
        /// <summary>
        /// Profession, strength, intelligence, dexterity and quickness, in that order.
        /// </summary>
        public int[] RequiredStats;
        public readonly List<QuestStepInfo> Steps = new List<QuestStepInfo>();
        public QuestRewardInfo Reward;
    }

    public class QuestStepInfo
    {
        /// <summary>
        /// What the step's Bring objectives take: item guid and quantity.
        /// </summary>
        public readonly List<(string item, int quantity)> Brings = new List<(string, int)>();
        public QuestRewardInfo Reward;
    }

    public class QuestRewardInfo
    {
        public int Experience, Gold;
        /// <summary>
        /// The item's guid, or null.
        /// </summary>
        public string Item;
        public int Quantity;
    }

    public partial class Catalog
    {
        public readonly List<QuestInfo> Quests = new List<QuestInfo>();

        public QuestInfo QuestById(string questId)
        {
            return Quests.FirstOrDefault(q => q.QuestId == questId);
        }

        private void LoadQuests(string resourcesRoot)
        {
            foreach (var file in Directory.GetFiles(Path.Combine(resourcesRoot, "ScriptableObjects", "Quests"), "*.json").OrderBy(f => f))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                var quest = new QuestInfo
                {
                    Id = Quests.Count + 1,
                    QuestId = root.GetProperty("questID").GetString(),
                    Title = root.GetProperty("title").GetString(),
                    RequiredLevel = Int(root, "requiredLevel"),
                    RequiredStats = new[] { "requiredProfession", "requiredStrength", "requiredIntelligence", "requiredDexterity", "requiredQuickness" }
                        .Select(name => Int(root, name)).ToArray(),
                    Reward = Reward(root)
                };
                foreach (var step in root.GetProperty("steps").EnumerateArray())
                {
                    var info = new QuestStepInfo { Reward = Reward(step) };
                    foreach (var objective in step.GetProperty("objectives").EnumerateArray())
                    {
                        if (objective.GetProperty("objectiveType").GetString() == "Bring")
                            info.Brings.Add((ItemGuid(objective.GetProperty("what").GetString()), objective.GetProperty("requiredAmount").GetInt32()));
                    }
                    quest.Steps.Add(info);
                }
                Quests.Add(quest);
            }
        }

        /// <summary>
        /// The "reward" of a quest or step; none when it is missing.
        /// </summary>
        private QuestRewardInfo Reward(JsonElement owner)
        {
            if (!owner.TryGetProperty("reward", out var reward)) return new QuestRewardInfo();
            string item = reward.TryGetProperty("item", out var path) ? ItemGuid(path.GetString()) : null;
            return new QuestRewardInfo
            {
                Experience = Int(reward, "experience"), Gold = Int(reward, "gold"), Item = item,
                Quantity = item == null ? 0 : reward.TryGetProperty("itemQuantity", out var quantity) ? quantity.GetInt32() : 1
            };
        }

        /// <summary>
        /// The guid of the item asset at a Resources path such as "ScriptableObjects/Items/Bread".
        /// </summary>
        private string ItemGuid(string path)
        {
            return ItemsByName[Path.GetFileName(path)].Guid;
        }
    }
}
