/*
 * JSON shapes for quest server replies, read with Newtonsoft.Json. Fields bind to JSON keys by
 * name, except the two snake_case keys mapped with JsonProperty. Progress, completion and
 * step-advance replies share QuestProgressData and list rewards or consumed items as pairs of item
 * id and quantity.
 */
using Newtonsoft.Json;

[System.Serializable]
public class QuestProgressResponse
{
    public bool success;
    public string message;
    public string errorMessage;
    public QuestProgressData questData;
    public bool questIcon;
}

[System.Serializable]
public class QuestProgressData
{
    public int id;
    [JsonProperty("unity_quest_id")] public string unityQuestId;
    public string title;
    [JsonProperty("current_step")] public string currentStep;
    public string status;
}

[System.Serializable]
public class QuestCompletionResponse
{
    public bool success;
    public string message;
    public QuestProgressData questData;
    public string rewards;
    public RewardItem[] rewardItems;
}

[System.Serializable]
public class QuestStepAdvanceResponse
{
    public bool success;
    public string message;
    public QuestProgressData questData;
    public ConsumedItem[] consumedItems;
    public string stepRewards;
    public RewardItem[] stepRewardItems;
}

[System.Serializable]
public class RewardItem
{
    /// <summary>
    /// The snake_case field name matches the item_id JSON key directly, with no attribute.
    /// </summary>
    public string item_id;
    public int quantity;
}

[System.Serializable]
public class ConsumedItem
{
    public string item_id;
    public int quantity;
}
