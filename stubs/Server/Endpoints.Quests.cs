// Stands in for the game's backend: the quest endpoints. The client moves a quest on only when a
// call succeeds, so a refusal answers HTTP 400 with { success: false, message, errorMessage }.
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        private static void MapQuests(WebApplication app, GameState state)
        {
            // The quests the hero took, and those it may take, at step 0.
            Get(app, state, "/quest/getAvailableQuestIds", (ctx, hero) =>
            {
                var quests = state.Catalog.Quests
                    .Select(quest => (quest, progress: hero.Quests.FirstOrDefault(p => p.QuestId == quest.QuestId)))
                    .Where(q => q.progress != null || GameState.MayTake(hero, q.quest))
                    .Select(q => new
                    {
                        id = q.quest.Id, unity_quest_id = q.quest.QuestId, title = q.quest.Title, status = q.progress?.Status ?? "available",
                        current_step = q.progress?.Step ?? 0, is_completed = q.progress?.Status == "completed",
                        objective_progress = q.progress?.ObjectiveProgress ?? "[]"
                    }).ToList();
                int[] stats = GameState.QuestStats(hero);
                return new
                {
                    success = true,
                    heroData = new { world = hero.World, level = hero.Level, profession_id = stats[0], strength = stats[1], intelligence = stats[2], dexterity = stats[3], quickness = stats[4] },
                    questIds = quests,
                    availableCount = quests.Count(q => q.status == "available"),
                    inProgressCount = quests.Count(q => q.status == "in_progress"),
                    completedCount = quests.Count(q => q.status == "completed"),
                    totalCount = quests.Count
                };
            });

            Post(app, state, "/quest/acceptQuest", (ctx, hero) =>
            {
                var quest = state.Catalog.QuestById(Param(ctx, "unity_quest_id"));
                if (quest == null) return QuestRefusal("There is no such quest.");
                if (hero.Quests.Any(p => p.QuestId == quest.QuestId)) return QuestRefusal("This quest is already taken.");
                if (!GameState.MayTake(hero, quest)) return QuestRefusal("Your hero can't take this quest yet.");
                var progress = new QuestProgress { Id = quest.Id, QuestId = quest.QuestId, Title = quest.Title, Status = "in_progress", ObjectiveProgress = "[]" };
                hero.Quests.Add(progress);
                return Advance(state, hero, quest, progress);
            });

            // next_step == current_step takes the items of the step's Bring objectives; the next
            // step gives the step's reward.
            Post(app, state, "/quest/advanceQuestStep", (ctx, hero) =>
            {
                var (quest, progress, refusal) = Taken(ctx, state, hero, "current_step");
                if (refusal != null) return refusal;
                int next = IntParam(ctx, "next_step");
                if (next == progress.Step)
                {
                    var taken = GameState.TakeQuestItems(hero, quest, progress);
                    if (taken == null) return QuestRefusal("You don't have what this step asks for.");
                    return new
                    {
                        success = true, message = "Items handed over.", questData = QuestData(progress),
                        consumedItems = taken.Select(t => new { item_id = t.item, quantity = t.quantity }), stepRewards = (string)null, stepRewardItems = new object[0]
                    };
                }
                if (next != progress.Step + 1 || next >= quest.Steps.Count) return QuestRefusal($"Step {next} does not follow step {progress.Step}.");
                if (!GameState.Delivered(quest, progress)) return QuestRefusal("Hand over what this step asks for first.");
                return Advance(state, hero, quest, progress);
            });

            Post(app, state, "/quest/completeQuest", (ctx, hero) =>
            {
                var (quest, progress, refusal) = Taken(ctx, state, hero, "final_step");
                if (refusal != null) return refusal;
                if (progress.Step != quest.Steps.Count - 1) return QuestRefusal("The quest has more steps.");
                if (!GameState.Delivered(quest, progress)) return QuestRefusal("Hand over what this step asks for first.");
                progress.Status = "completed";
                var items = state.GiveReward(hero, quest.Reward);
                return new
                {
                    success = true, message = "Quest completed.", questData = QuestData(progress), rewards = state.RewardText(quest.Reward),
                    rewardItems = items.Select(i => new { item_id = i.item, quantity = i.quantity })
                };
            });

            Post(app, state, "/quest/updateObjectiveProgress", (ctx, hero) =>
            {
                var (_, progress, refusal) = Taken(ctx, state, hero, "current_step");
                if (refusal != null) return refusal;
                string amounts = Param(ctx, "objective_progress");
                try
                {
                    JsonSerializer.Deserialize<int[]>(amounts);
                }
                catch (JsonException)
                {
                    return QuestRefusal("objective_progress must be a list of numbers.");
                }
                progress.ObjectiveProgress = amounts;
                return new { success = true, message = "Progress saved.", questData = QuestData(progress) };
            });
        }

        /// <summary>
        /// The quest unity_quest_id names, which the hero has in progress at the step the parameter
        /// gives; otherwise the refusal.
        /// </summary>
        private static (QuestInfo, QuestProgress, IResult) Taken(HttpContext ctx, GameState state, Hero hero, string stepParam)
        {
            var quest = state.Catalog.QuestById(Param(ctx, "unity_quest_id"));
            var progress = quest == null ? null : hero.Quests.FirstOrDefault(p => p.QuestId == quest.QuestId && p.Status == "in_progress");
            if (progress == null) return (null, null, QuestRefusal("This quest is not in progress."));
            if (IntParam(ctx, stepParam) != progress.Step) return (null, null, QuestRefusal($"The quest is at step {progress.Step}."));
            return (quest, progress, null);
        }

        /// <summary>
        /// Moves the quest to its next step, giving the reward of the step it leaves.
        /// </summary>
        private static object Advance(GameState state, Hero hero, QuestInfo quest, QuestProgress progress)
        {
            var reward = quest.Steps[progress.Step].Reward;
            var items = state.GiveReward(hero, reward);
            progress.Step++;
            progress.ObjectiveProgress = "[]";
            progress.Delivered = false;
            return new
            {
                success = true, message = "Quest step " + progress.Step + ".", questData = QuestData(progress), consumedItems = new object[0],
                stepRewards = state.RewardText(reward), stepRewardItems = items.Select(i => new { item_id = i.item, quantity = i.quantity })
            };
        }

        private static object QuestData(QuestProgress progress)
        {
            return new { id = progress.Id, unity_quest_id = progress.QuestId, title = progress.Title, current_step = progress.Step, status = progress.Status };
        }

        private static IResult QuestRefusal(string message)
        {
            return Results.Json(new { success = false, message, errorMessage = message }, JsonOptions, statusCode: StatusCodes.Status400BadRequest);
        }
    }
}
