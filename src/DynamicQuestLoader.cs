/*
 * Fetches the hero's quest list from the quest API and turns each entry into a runtime QuestSO,
 * kept in a list that GetDynamicQuests exposes. Both public loaders send the same GET request. The
 * response callback deserializes a QuestAPIResponse with Newtonsoft, and
 * CreateDynamicQuestSOsFromAPIData rebuilds the list only when the reply's success flag is set.
 * Failures are only logged, so after a failed request or an unsuccessful reply the list keeps its
 * previous contents.
 */
using System.Collections.Generic;
using UnityEngine;
using RSG;
using Newtonsoft.Json;
using Proyecto26;

/// <summary>
/// Loads quests dynamically from the API based on player's current world and story progression
/// </summary>
public class DynamicQuestLoader : MonoBehaviour
{
    /// <summary>
    /// Only CreateDynamicQuestSOsFromAPIData fills this list, and it does so with QuestSO instances
    /// created in memory rather than loaded from assets.
    /// </summary>
    private List<QuestSO> dynamicQuests = new List<QuestSO>();
    
    /// <summary>
    /// Coroutine form of LoadDynamicQuests: it sends the request and yields one frame without
    /// waiting on the promise, so the list is filled whenever the response callback runs, not when
    /// the coroutine ends.
    /// </summary>
    public System.Collections.IEnumerator LoadDynamicQuestsFromAPI()
    {
        Debug.Log("Loading dynamic quests from API...");
        
        var promise = Proyecto26.RestClient.Get(new RequestHelper
        {
            Uri = Globals.apiBasePath + "/quest/loadQuestsForHero", 
            EnableDebug = true
        })
        .Then(response => {
            Debug.Log("Dynamic Quest Response: " + response.Text);
            
            // The catch also covers exceptions thrown while building the QuestSOs. For example, a
            // body of literal null deserializes to a null apiResponse, and the success check then
            // throws here.
            try {
                QuestAPIResponse apiResponse = JsonConvert.DeserializeObject<QuestAPIResponse>(response.Text);
                
                if (apiResponse.success) {
                    Debug.Log($"Successfully loaded {apiResponse.questCount} dynamic quests from API");
                    CreateDynamicQuestSOsFromAPIData(apiResponse.quests);
                } else {
                    Debug.LogError("Dynamic quest API returned unsuccessful response");
                }
            }
            catch (System.Exception ex) {
                Debug.LogError("Error parsing dynamic quest API response: " + ex.Message);
            }
        });
        
        // Attached to the promise returned by Then, so a failed request reaches this handler;
        // parse errors are already handled inside the callback.
        promise.Catch(error => {
            Debug.LogError("Error loading dynamic quests from API: " + error.Message);
        });
        
        yield return null; // Will be called as coroutine
    }
    
    public void LoadDynamicQuests()
    {
        Debug.Log("Loading dynamic quests from API...");
        
        var promise = Proyecto26.RestClient.Get(new RequestHelper
        {
            Uri = Globals.apiBasePath + "/quest/loadQuestsForHero", 
            EnableDebug = true
        })
        .Then(response => {
            Debug.Log("Dynamic Quest Response: " + response.Text);
            
            try {
                QuestAPIResponse apiResponse = JsonConvert.DeserializeObject<QuestAPIResponse>(response.Text);
                
                if (apiResponse.success) {
                    Debug.Log($"Successfully loaded {apiResponse.questCount} dynamic quests from API");
                    CreateDynamicQuestSOsFromAPIData(apiResponse.quests);
                } else {
                    Debug.LogError("Dynamic quest API returned unsuccessful response");
                }
            }
            catch (System.Exception ex) {
                Debug.LogError("Error parsing dynamic quest API response: " + ex.Message);
            }
        });
        
        promise.Catch(error => {
            Debug.LogError("Error loading dynamic quests from API: " + error.Message);
        });
    }
    
    private void CreateDynamicQuestSOsFromAPIData(QuestAPIData[] quests)
    {
        // Clearing first makes each successful load replace the list rather than extend it. A null
        // quests array throws on the foreach and lands in the caller's catch with the list already
        // emptied.
        dynamicQuests.Clear();
        
        foreach (var quest in quests)
        {
            // Create a QuestSO from API data
            QuestSO questSO = ScriptableObject.CreateInstance<QuestSO>();
            questSO.questID = quest.unity_quest_id;
            questSO.title = quest.title;
            questSO.description = quest.description;
            questSO.worldId = quest.world_id;
            questSO.requiredLevel = quest.required_level;
            questSO.requiredProfession = quest.required_profession;
            questSO.requiredStrength = quest.required_strength;
            questSO.requiredIntelligence = quest.required_intelligence;
            questSO.requiredDexterity = quest.required_dexterity;
            questSO.requiredQuickness = quest.required_quickness;
            questSO.type = MapQuestType(quest.quest_type_id);
            
            // Create quest steps
            if (quest.steps != null && quest.steps.Length > 0)
            {
                // Only each step's objective is carried over. With no steps in the data, steps
                // stays as CreateInstance left it.
                questSO.steps = new QuestStep[quest.steps.Length];
                for (int i = 0; i < quest.steps.Length; i++)
                {
                    questSO.steps[i] = new QuestStep
                    {
                        objective = quest.steps[i].objective
                    };
                }
            }
            
            // Create quest rewards if available
            if (quest.rewards != null)
            {
                // Any non-null rewards value yields a default QuestReward; the reward contents
                // themselves are not read.
                questSO.reward = new QuestReward();
            }
            
            dynamicQuests.Add(questSO);
            Debug.Log($"Created dynamic QuestSO for: {questSO.title} (World: {questSO.worldId})");
        }
    }
    
    /// <summary>
    /// For example, quest_type_id 4 gives Side, and an unlisted id such as 7 also falls back to
    /// Side.
    /// </summary>
    private QuestType MapQuestType(int questTypeId)
    {
        // Map API quest_type_id to QuestType enum
        switch (questTypeId)
        {
            case 3: // Main objectives
                return QuestType.Main;
            case 4: // Side quests
                return QuestType.Side;
            case 5: // Daily quests
                return QuestType.Daily;
            default:
                return QuestType.Side;
        }
    }
    
    /// <summary>
    /// Returns the field itself, so a caller holding it sees the list cleared and refilled by a
    /// later load.
    /// </summary>
    public List<QuestSO> GetDynamicQuests()
    {
        return dynamicQuests;
    }
}

/// <summary>
/// Newtonsoft matches these public fields to the reply's JSON keys by name.
/// </summary>
[System.Serializable]
public class QuestAPIResponse
{
    public bool success;
    public HeroAPIData heroData;
    public QuestAPIData[] quests;
    public int questCount;
}

[System.Serializable]
public class QuestAPIData
{
    public int id;
    public string unity_quest_id;
    public string title;
    public string description;
    public int quest_type_id;
    public int total_steps;
    public int world_id;
    public int required_level;
    public int required_profession;
    public int required_strength;
    public int required_intelligence;
    public int required_dexterity;
    public int required_quickness;
    /// <summary>
    /// Declared as object, these hold whatever JSON the API sends; Newtonsoft gives JSON objects
    /// and arrays as its own token types.
    /// </summary>
    public object rewards;
    public object unity_data;
    public QuestStepAPIData[] steps;
}

[System.Serializable]
public class QuestStepAPIData
{
    public int id;
    public string unity_step_id;
    public int step_number;
    public string description;
    public string objective;
    public object requirements;
    public object objectives;
}
