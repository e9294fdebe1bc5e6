using System.Collections.Generic;
using UnityEngine;
using RSG;
using Newtonsoft.Json;
using Proyecto26;

/// <summary>
/// Restores quest state for the hero from the server: completed quests are remembered, all others
/// are started on the QuestTracker at their saved step.
/// </summary>
public class InitQuests : MonoBehaviour
{
    // Event fired when quests are populated from API
    public static event System.Action OnQuestsInitialized;

    // Store completed quests from API for reference
    private List<QuestIDData> _completedQuestIds = new List<QuestIDData>();

    /// <summary>
    /// Gets all quests that were completed according to the API
    /// </summary>
    public List<QuestIDData> GetCompletedQuests()
    {
        // Returns the live list; a reload clears it in place.
        return _completedQuestIds;
    }

    /// <summary>
    /// Adds a quest to the completed quests list (called by QuestTracker when quest completes)
    /// </summary>
    public void AddCompletedQuest(QuestSO questSO)
    {
        Debug.Log($"[InitQuests] AddCompletedQuest called for: {(questSO != null ? questSO.title : "NULL")}");

        if (questSO == null)
        {
            Debug.LogError("Cannot add null quest to completed list");
            return;
        }

        // Check if quest is already in the completed list
        if (_completedQuestIds.Exists(q => q.unity_quest_id == questSO.questID))
        {
            Debug.LogWarning($"Quest {questSO.title} is already in completed list");
            return;
        }

        // Create a QuestIDData entry for the completed quest
        QuestIDData completedQuestData = new QuestIDData
        {
            unity_quest_id = questSO.questID,
            title = questSO.title,
            status = "completed",
            current_step = -1,
            is_completed = true
        };

        _completedQuestIds.Add(completedQuestData);
        Debug.Log($"[InitQuests] ✅ Successfully added {questSO.title} to completed list. Total completed: {_completedQuestIds.Count}");
    }
    
    private List<QuestSO> questsToInitialize;
    private QuestSO[] allQuests;
    private QuestTracker _questTracker;
    
    /// <summary>
    /// Resources are loaded in Awake so allQuests exists before Start issues the request that looks
    /// quests up by id.
    /// </summary>
    private void Awake()
    {
        _questTracker = GetComponent<QuestTracker>();
        questsToInitialize = new List<QuestSO>();
        
        // Load all QuestSO ScriptableObjects from Resources
        LoadAllQuests();
    }
    
    private void LoadAllQuests()
    {
        // Load all quests from Resources/ScriptableObjects/Quests
        allQuests = Resources.LoadAll<QuestSO>("ScriptableObjects/Quests");
        Debug.Log($"Loaded {allQuests.Length} quest ScriptableObjects from Resources");
    }
    
    private void Start()
    {
        // Load quest progress from API instead of using static defaults
        LoadQuestsFromAPI();
    }

    /// <summary>
    /// Reloads all quest data from the API - used for hard refresh (F6)
    /// Resets all quest progress and reloads from database
    /// </summary>
    public void ReloadQuests()
    {
        Debug.Log("═══════════════════════════════════════════════════════");
        Debug.Log("[F6 RELOAD] ★ STARTING QUEST RELOAD FROM API ★");
        Debug.Log("═══════════════════════════════════════════════════════");

        // Clear all cached data
        _completedQuestIds.Clear();
        Debug.Log($"[F6 RELOAD] Cleared {_completedQuestIds.Count} completed quests");

        // Clear quest tracker state
        if (_questTracker != null)
        {
            Debug.Log($"[F6 RELOAD] About to clear {_questTracker.activeQuests.Count} active quests from tracker");
            _questTracker.ClearAllQuests();
        }
        else
        {
            Debug.LogError("[F6 RELOAD] _questTracker is NULL!");
        }

        // Reload quests from API
        Debug.Log("[F6 RELOAD] Initiating API call to reload quest data...");
        LoadQuestsFromAPI();
    }

    /// <summary>
    /// The response is handled asynchronously. Every early return leaves the tracker unchanged and
    /// does not raise OnQuestsInitialized.
    /// </summary>
    private void LoadQuestsFromAPI()
    {
        // First, load available quests from API
        Debug.Log("Loading available quest IDs from API...");

        var promise = Proyecto26.RestClient.Get(new RequestHelper
        {
            Uri = Globals.apiBasePath + "/quest/getAvailableQuestIds",
            EnableDebug = true
        })
        .Then(response => {
            Debug.Log("Quest IDs Response: " + response.Text);
            Debug.Log("[F6 RELOAD DEBUG] ========== RAW API RESPONSE ==========");
            Debug.Log(response.Text);
            Debug.Log("[F6 RELOAD DEBUG] =====================================");

            try {
                // Check for null response
                if (string.IsNullOrEmpty(response.Text)) {
                    Debug.LogError("API response is null or empty");
                    return;
                }

                QuestIDResponse questResponse = JsonConvert.DeserializeObject<QuestIDResponse>(response.Text);

                // Check for null deserialization result
                if (questResponse == null) {
                    Debug.LogError("Failed to deserialize quest response - questResponse is null");
                    return;
                }

                if (questResponse.success) {
                    Debug.Log($"Successfully loaded {questResponse.totalCount} total quest IDs from API");
                    Debug.Log($"Available: {questResponse.availableCount}, In Progress: {questResponse.inProgressCount}, Completed: {questResponse.completedCount}");

                    // Check for null questIds array
                    if (questResponse.questIds == null) {
                        Debug.LogWarning("questIds array is null in API response");
                        return;
                    }

                    PopulateQuestsFromAPI(questResponse.questIds);
                } else {
                    Debug.LogError("API returned unsuccessful response");
                }
            }
            catch (System.Exception ex) {
                Debug.LogError("Error parsing quest IDs API response: " + ex.Message);
                Debug.LogError("Stack trace: " + ex.StackTrace);
                Debug.LogError("Raw API response: " + response.Text);
            }
        });

        promise.Catch(error => {
            Debug.LogError("Error loading quest IDs from API: " + error.Message);
        });
    }
    
    /// <summary>
    /// Completed quests are only recorded and never added to the tracker. Ids with no matching
    /// ScriptableObject are skipped with a warning.
    /// </summary>
    private void PopulateQuestsFromAPI(QuestIDData[] allQuestIds)
    {
        Debug.Log("Populating quest list from API data...");
        Debug.Log($"[DEBUG] Total quest IDs received from API: {allQuestIds.Length}");

        questsToInitialize.Clear();
        _completedQuestIds.Clear(); // Clear completed quests list
        Debug.Log($"[DEBUG] Cleared questsToInitialize and _completedQuestIds lists");
        
        foreach (var apiQuest in allQuestIds)
        {
            // Check if API quest data is null
            if (apiQuest == null)
            {
                Debug.LogWarning("API quest data is null, skipping...");
                continue;
            }

            Debug.Log($"[DEBUG] Processing quest: {apiQuest.title} | unity_quest_id: {apiQuest.unity_quest_id} | status: {apiQuest.status} | current_step: {apiQuest.current_step} | is_completed: {apiQuest.is_completed}");
            
            if (apiQuest.status == "completed")
            {
                // Store completed quests for later marking
                Debug.Log($"Storing completed quest: {apiQuest.title} (ID: {apiQuest.unity_quest_id})");
                _completedQuestIds.Add(apiQuest);
                continue;
            }
            
            // Only load QuestSO from the database ID saved
            QuestSO matchingQuestSO = GetQuestById(apiQuest.unity_quest_id);
            
            if (matchingQuestSO != null)
            {
                questsToInitialize.Add(matchingQuestSO);
                Debug.Log($"Added quest to initialize list: {matchingQuestSO.title} (ID: {apiQuest.unity_quest_id}) - Status: {apiQuest.status}, Step: {apiQuest.current_step}");
            }
            else
            {
                Debug.LogWarning($"Quest with ID '{apiQuest.unity_quest_id}' not found in Resources. Make sure the ScriptableObject exists.");
            }
        }
        
        Debug.Log($"[DEBUG] Finished processing {allQuestIds.Length} quests. QuestsToInitialize: {questsToInitialize.Count}, Completed: {_completedQuestIds.Count}");
        
        // This order matters: quests must be active before RestoreTrackedQuest checks
        // activeQuests, and listeners of OnQuestsInitialized see the finished state. The saved id
        // is read first, as adding the first quest in progress tracks that one and saves it.
        string savedQuestID = PlayerPrefs.GetString("TrackedQuestID", "");
        InitializeQuestsWithProgress(allQuestIds);

        // Restore PlayerPrefs tracked quest now that quests are loaded
        RestoreTrackedQuest(savedQuestID);

        // Broadcast event that quests have been initialized from API
        OnQuestsInitialized?.Invoke();

        Debug.Log("═══════════════════════════════════════════════════════");
        Debug.Log("[F6 RELOAD] ★ QUEST RELOAD COMPLETE ★");
        Debug.Log("═══════════════════════════════════════════════════════");
    }
    
    /// <summary>
    /// Linear search by id; the first match wins if two assets share an id.
    /// </summary>
    public QuestSO GetQuestById(string questId)
    {
        foreach (var quest in allQuests)
        {
            if (quest.questID == questId)
            {
                return quest;
            }
        }
        return null; // Return null if not found
    }

    /// <summary>
    /// A saved id is dropped from PlayerPrefs when the quest no longer exists or is not active
    /// after the load.
    /// </summary>
    private void RestoreTrackedQuest(string savedQuestID)
    {
        if (string.IsNullOrEmpty(savedQuestID))
            return;

        QuestSO trackedQuest = GetQuestById(savedQuestID);
        if (trackedQuest == null)
        {
            Debug.Log($"Tracked quest '{savedQuestID}' no longer exists, clearing saved preference.");
            PlayerPrefs.DeleteKey("TrackedQuestID");
            return;
        }

        if (!_questTracker.activeQuests.Exists(q => q.questSO.questID == savedQuestID))
        {
            Debug.Log($"Tracked quest '{savedQuestID}' is no longer active, clearing saved preference.");
            PlayerPrefs.DeleteKey("TrackedQuestID");
            return;
        }

        Debug.Log($"Restoring tracked quest from PlayerPrefs: {trackedQuest.title}");
        _questTracker.SetCurrentQuest(trackedQuest);
    }

    private void InitializeQuestsWithProgress(QuestIDData[] allQuestIds)
    {
        Debug.Log($"Initializing {questsToInitialize.Count} non-completed quests from API...");
        
        // Initialize only the non-completed quests
        foreach (var quest in questsToInitialize)
        {
            // Check if quest is null
            if (quest == null)
            {
                Debug.LogWarning("Quest is null, skipping...");
                continue;
            }

            // Find the matching API data for additional info (hero level, world, etc.)
            var matchingApiData = System.Array.Find(allQuestIds, q => q.unity_quest_id == quest.questID);

            if (matchingApiData != null)
            {
                // Use the save state from API (current_step from database)
                int questStep = matchingApiData.current_step;
                Debug.Log($"Initializing quest {quest.title} at step {questStep} (Status: {matchingApiData.status})");
                _questTracker.AddQuestToActive(quest, questStep);
                
                // Load saved objective progress if available
                if (!string.IsNullOrEmpty(matchingApiData.objective_progress) && questStep > 0)
                {
                    ActiveQuest activeQuest = _questTracker.GetActiveQuest(quest);
                    if (activeQuest != null)
                    {
                        activeQuest.LoadCurrentStepProgress(matchingApiData.objective_progress);
                        Debug.Log($"Loaded objective progress for quest {quest.title}: {matchingApiData.objective_progress}");
                    }
                }
            }
            else
            {
                // If no matching API data, initialize at step 0 (not started)
                Debug.LogWarning($"No API data found for quest {quest.title}, initializing at step 0");
                _questTracker.AddQuestToActive(quest, 0);
            }
        }
        
        // Refresh quest tracker UI after initializing all quests from API
        // This ensures the UI shows the correct current step for each quest
        if (_questTracker != null && _questTracker.CurrentQuest != null)
        {
            // Setting the same quest again redraws the tracker UI with the steps that were just
            // restored.
            _questTracker.SetCurrentQuest(_questTracker.CurrentQuest.questSO);
            Debug.Log($"Refreshed quest tracker UI for: {_questTracker.CurrentQuest.questSO.title}");
        }
    }
}

[System.Serializable]
public class QuestIDResponse
{
    public bool success;
    public HeroAPIData heroData;
    public QuestIDData[] questIds;
    public int availableCount;
    public int inProgressCount;
    public int completedCount;
    public int totalCount;
}

[System.Serializable]
public class QuestIDData
{
    public int id;
    public string unity_quest_id;
    public string title;
    public string status; // "available", "in_progress", "completed", "failed", "pending"
    public int current_step;
    public bool is_completed;
    public string objective_progress; // JSON string: [1,3,0,1,0] - tracks per-objective counter progress
}

[System.Serializable]
public class HeroAPIData
{
    public int world;
    public int level;
    public int profession_id;
    public int strength;
    public int intelligence;
    public int dexterity;
    public int quickness;
}

[System.Serializable]
public class QuestProgressAPIResponse
{
    public bool success;
    public bool found;
    public QuestProgressAPIData quest;
    public QuestStepProgress[] progress;
    public int totalSteps;
    public int completedSteps;
}

[System.Serializable]
public class QuestProgressAPIData
{
    public int id;
    public string unity_quest_id;
    public string title;
    public string description;
    public int total_steps;
}

[System.Serializable]
public class QuestStepProgress
{
    public int step_number;
    public bool completed;
    public string completed_at;
}
