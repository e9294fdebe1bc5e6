using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Proyecto26;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using JetBrains.Annotations;

public class QuestTracker : MonoBehaviour
{
    // Singleton instance
    public static QuestTracker Instance { get; private set; }

    [SerializeField] private PopupManager _popupManager;

    [SerializeField] private GameObject questMarkerPrefab;
    [SerializeField] private GameObject questTriggerPrefab;
    [SerializeField] private GameObject questDialogIconPrefab;

    private ActiveQuest currentQuest = null;
    public ActiveQuest CurrentQuest => currentQuest;

    #region Events

    public static event Action OnActiveQuestsUpdated;
    public static event Action<QuestSO> OnQuestCompleted;
    public static event Action OnTrackedQuestChanged;
    public static event Action<bool> OnQuestDialogStateChanged;
    public static event Action OnObjectiveProgressUpdated;

    #endregion

    [SerializeField] private GameObject activeQuestWrapper;
    [SerializeField] private TextMeshProUGUI activeQuestTitle;
    [SerializeField] private TextMeshProUGUI activeQuestStepInfo;

    [SerializeField] private QuestDialogOverlay questDialogOverlay;

    [Header("Default Quest NPC Settings")]
    [SerializeField]
    [Tooltip("NPCdynamic prefab to instantiate for quest NPCs (used when QuestNPCSO has CharacterSO)")]
    private NPCdynamic defaultQuestNPCPrefab;

    [SerializeField]
    [Tooltip("Fallback CharacterSO when QuestNPCSO has GameObject prefab without Character component")]
    private CharacterSO defaultQuestNPCCharacterSO;

    private bool movingQuestToNextStep = false;

    public List<ActiveQuest> activeQuests = new List<ActiveQuest>();

    Dictionary<string, GameObject> instantiatedNPCs = new Dictionary<string, GameObject>();
    Dictionary<string, GameObject> instantiatedItems = new Dictionary<string, GameObject>();

    // Runtime cache of objectives being tracked for gather progress
    HashSet<BaseScriptableObject> _activeGatherItems = new HashSet<BaseScriptableObject>();
    
    // Runtime cache of kill targets being tracked
    HashSet<BaseScriptableObject> _activeKillTargets = new HashSet<BaseScriptableObject>();

    // Reference to running dialog coroutine so it can be cancelled if player walks away
    private Coroutine _questDialogCoroutine = null;

    // NPC that got paused for quest dialogue
    private GameObject _pausedNPC = null;

    // Cached references for XP fly FX
    HeroStats heroStats;
    private Transform _heroTransform;
    private Transform _npcsParent;

    // Unity lifecycle

    void Awake()
    {
        // The singleton keeps the first instance; later copies destroy their own GameObject.
        if (Instance != null && Instance != this)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        Instance = this;

        // Cache HeroStats — used for XP, gold rewards
        heroStats = HeroStats.Instance;
        
        // Cache hero transform and NPCs parent for XP fly FX
        var heroGameObject = GameObject.FindGameObjectWithTag("Player");
        _heroTransform = heroGameObject != null ? heroGameObject.transform : null;
        
        // Find NPCCtrl transform as parent for spawned quest NPCs
        var npcsWrapper = FindObjectOfType<NPCCtrl>();
        // Falls back to this tracker's transform when no NPCCtrl exists in the scene.
        _npcsParent = npcsWrapper != null ? npcsWrapper.transform : transform;

        // Auto-find quest overlay if not assigned
        if (questDialogOverlay == null)
        {
            GameObject overlayObj = GameObject.FindGameObjectWithTag("overlay");
            if (overlayObj != null)
            {
                questDialogOverlay = overlayObj.GetComponent<QuestDialogOverlay>();
            }
        }

        // UI will be initialized when first quest is added
        activeQuestWrapper.SetActive(false);
    }

    /// <summary>
    /// Subscribe to QuestDialogOverlay events and dialog state changes
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("[QuestTracker] OnEnable called");

        if (questDialogOverlay != null)
        {
            Debug.Log("[QuestTracker] Subscribing to overlay events");
            questDialogOverlay.OnOverlayClicked += HandleOverlayClick;
            questDialogOverlay.OnCloseButtonClicked += HandleOverlayClose;
        }
        else
        {
            Debug.LogWarning("[QuestTracker] questDialogOverlay is null in OnEnable");
        }

        // Subscribe to dialog state changes
        OnQuestDialogStateChanged += HandleDialogStateChanged;
        NPCCtrl.OnPlayerKilledNPC += HandlePlayerKilledNPC;
    }

    /// <summary>
    /// Unsubscribe from QuestDialogOverlay events
    /// </summary>
    private void OnDisable()
    {
        if (questDialogOverlay != null)
        {
            questDialogOverlay.OnOverlayClicked -= HandleOverlayClick;
            questDialogOverlay.OnCloseButtonClicked -= HandleOverlayClose;
        }

        // Unsubscribe from dialog state changes
        OnQuestDialogStateChanged -= HandleDialogStateChanged;
        NPCCtrl.OnPlayerKilledNPC -= HandlePlayerKilledNPC;
    }

    /// <summary>
    /// Add a quest to the active quests list.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    public void AddQuestToActive(QuestSO questSO, int currentStep)
    {
        // Create new ActiveQuest at specified step
        var newQuest = new ActiveQuest(questSO, currentStep);
        activeQuests.Add(newQuest);
        OnActiveQuestsUpdated?.Invoke();

        // The new quest is made current only long enough to set up its step objects, because setup
        // reads currentQuest.
        var previousQuest = currentQuest;

        // Temporarily set as current to set up objects
        currentQuest = newQuest;
        newQuest.CurrentStepTriggerObject = currentStepSetUp();
        SetupCustomPointerObject(newQuest);

        RebuildObjectivesCache();

        // Track as current quest if none was tracked and the quest is in progress
        if (previousQuest == null && currentStep > 0)
        {
            // This is the first quest being loaded - set it as tracked
            updateCurrentQuestTracker(currentQuest);
            UpdateMinimapTargetForQuest(currentQuest);
            
            // Save to PlayerPrefs
            PlayerPrefs.SetString("TrackedQuestID", currentQuest.questSO.questID);
            PlayerPrefs.Save();
            
            OnTrackedQuestChanged?.Invoke();
        }
        else
        {
            // Restore previous current quest
            currentQuest = previousQuest;
            UpdateMinimapTargetForQuest(previousQuest);
        }

        if (currentStep > 0)
        {
            Debug.Log("Quest restored (in progress): " + questSO.title + " at step " + currentStep);
        }
        else
        {
            Debug.Log("Quest added to available: " + questSO.title);
        }
    }

    /// <summary>
    /// Set a quest as the current quest being find/tracked.
    /// </summary>
    /// <param name="questSO"></param>
    public void SetCurrentQuest(QuestSO questSO)
    {
        if (questSO == null)
        {
            Debug.LogError("QuestSO is null, cannot set current quest.");
            return;
        }

        this.currentQuest = GetActiveQuest(questSO);

        if (currentQuest == null){
            Debug.LogError("Trying to set current quest to inactive quest: " + questSO.title);
            return;
        }

        Debug.Log("Current quest set to: " + this.currentQuest.questSO.title);

        // Save current quest ID to PlayerPrefs so it persists across save/load cycles
        PlayerPrefs.SetString("TrackedQuestID", currentQuest.questSO.questID);
        PlayerPrefs.Save();

        updateCurrentQuestTracker(this.currentQuest);
        UpdateMinimapTargetForQuest(this.currentQuest);
        OnTrackedQuestChanged?.Invoke();
    }

    public bool IsCurrentQuest(QuestSO questSO){
        return currentQuest != null && currentQuest.questSO.questID == questSO.questID;
    }

    /// <summary>
    /// Clears the current quest from the tracker UI without deleting the quest state.
    /// </summary>
    public void ClearCurrentQuest()
    {
        currentQuest = null;
        
        // Delete the tracked quest ID from PlayerPrefs
        PlayerPrefs.DeleteKey("TrackedQuestID");
        PlayerPrefs.Save();
        
        updateCurrentQuestTracker(null);

        if (MinimapController.Instance != null)
        {
            MinimapController.Instance.ClearQuestTarget();
        }

        OnTrackedQuestChanged?.Invoke();
    }

    /// <summary>
    /// Deletes all active quests and cleans up their instantiated objects.
    /// </summary>
    public void ClearAllQuests()
    {
        Debug.Log("[QuestTracker] Clearing all active quests...");

        // Delete all instantiated trigger objects (markers, quest triggers)
        foreach (var quest in activeQuests)
        {
            // The trigger object is the location or NPC itself for Activate steps, so only what the
            // step put on it goes.
            if (quest.CurrentStepTriggerObject != null)
            {
                foreach (Transform child in quest.CurrentStepTriggerObject.transform)
                {
                    if (child.name.Contains("QuestMarker") || child.name.Contains("QuestTrigger"))
                    {
                        Destroy(child.gameObject);
                    }
                }
                quest.CurrentStepTriggerObject.GetComponent<NPCdynamic>()?.HideQuestDialogIcon();
            }
        }

        // Destroy all instantiated NPCs
        foreach (var npcObj in instantiatedNPCs.Values)
        {
            if (npcObj != null)
            {
                Destroy(npcObj);
            }
        }
        instantiatedNPCs.Clear();

        // Destroy all instantiated items
        foreach (var itemObj in instantiatedItems.Values)
        {
            if (itemObj != null)
            {
                Destroy(itemObj);
            }
        }
        instantiatedItems.Clear();

        // Clear the quest list
        activeQuests.Clear();

        // Reset current quest
        currentQuest = null;

        // Clear the PlayerPrefs data
        PlayerPrefs.DeleteKey("TrackedQuestID");
        PlayerPrefs.Save();

        // Hide UI
        activeQuestWrapper.SetActive(false);

        if (MinimapController.Instance != null)
        {
            MinimapController.Instance.ClearQuestTarget();
        }

        // Notify that quests have been cleared
        OnActiveQuestsUpdated?.Invoke();
        OnTrackedQuestChanged?.Invoke();

        Debug.Log("[QuestTracker] All quests cleared and UI updated.");
    }
    /// <summary>
    /// Get the quest's current step.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <returns>Quest's current step.</returns>
    [CanBeNull]
    public QuestStep GetQuestCurrentStep(QuestSO questSO)
    {
        ActiveQuest? activeQuest = GetActiveQuest(questSO);
        if (activeQuest == null){
            Debug.LogError("Trying to get current step of inactive quest: " + questSO.title);
            return null;
        }
        return activeQuest.GetCurrentStep();
    }

    /// <summary>
    /// Get the current quest's current step.
    /// </summary>
    /// <returns>Current quest's current step.</returns>
    [CanBeNull]
    public QuestStep GetCurrentQuestsCurrentStep()
    {
        if (currentQuest == null){
            Debug.Log("Trying to get current step of inactive quest.");
            return null;
        }
        return currentQuest.GetCurrentStep();
    }

    /// <summary>
    /// Called when quest trigger zone is entered. Starts the dialog or action for the quest's current step.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <param name="npcObject">The NPC GameObject that has the QuestTrigger childed 
    /// (optional, used to pause NPC schedule during quest interaction).</param>

    public void TriggerZoneEntered(QuestSO questSO, GameObject npcObject = null, Vector3 playerPosition = default)
    {
        // Blocks re-entry while a step transition is in progress, so the old step's trigger cannot
        // start a second dialog or advance twice.
        if (movingQuestToNextStep)
        {
            Debug.Log("Quest is currently moving to the next step, skipping zone entered trigger.");
            return;
        }

        ActiveQuest activeQuest = GetActiveQuest(questSO);
        if (activeQuest == null)
        {
            Debug.LogWarning("[QuestTracker] Quest trigger fired for '" + (questSO != null ? questSO.title : "NULL") + "' but quest is not in active quests. It may be completed or not yet available.");
            return;
        }

        // Pause NPC schedule if an NPC was triggered
        if (npcObject != null)
        {
            ScheduledNPC npcScheduler = npcObject.GetComponent<ScheduledNPC>();
            if (npcScheduler != null)
            {
                npcScheduler.PauseSchedule();
                _pausedNPC = npcObject;
                Debug.Log($"[QuestTracker] Paused schedule for {npcObject.name}");
            }
        }

        // Check if player is at the start of the quest
        if (activeQuest.currentStepIndex == 0)
        {
            Debug.Log("Quest is at step 0, showing quest dialog then acceptance modal.");
            // Notify that dialog is starting
            OnQuestDialogStateChanged?.Invoke(true);
            _questDialogCoroutine = StartCoroutine(ShowQuestDialogThenModal(questSO));
            return;
        }

        QuestStep currentStep = activeQuest.GetCurrentStep();
        // Item pickup is checked before objective type, so a SpawnItem step is handled here
        // whatever its first objective is.
        if (currentStep.preparation != null && currentStep.preparation.type == QuestStepPrepType.SpawnItem)
        {
            // Quest item pickup — mark it collected, play a sound and advance directly, no dialog
            if (activeQuest.CurrentStepTriggerObject == null || !activeQuest.CurrentStepTriggerObject.activeSelf)
            {
                Debug.Log("Quest item already collected, ignoring trigger.");
                return;
            }
            Debug.Log("Quest item collected! Moving to next step.");
            // Set before the popup and API round trip so repeated trigger entries on the same item
            // are ignored until MoveQuestToNextStepInternal or CompleteQuestInternal clears it, or a
            // failed save puts the item back.
            movingQuestToNextStep = true;
            activeQuest.CurrentStepTriggerObject.SetActive(false);
            if (AdHocSoundPlayer.Instance != null)
            {
                AdHocSoundPlayer.Instance.PlayQuestItemCollected();
            }
            if (currentStep.objectives != null && currentStep.objectives.Length > 0)
            {
                OnQuestDialogStateChanged?.Invoke(true);
                _questDialogCoroutine = StartCoroutine(ShowVisitDialogThenPopup(questSO, currentStep, activeQuest.currentStepIndex));
            }
            else
            {
                MoveQuestToNextStep(questSO);
            }
        }
        else if (currentStep.objectives != null && currentStep.objectives.Length > 0 && currentStep.objectives[0].objectiveType == ObjectiveType.Visit)
        {
            // Player is in a quest step that requires visiting a location
            Debug.Log("Quest is at step " + activeQuest.currentStepIndex + ", showing dialog then popup.");
            OnQuestDialogStateChanged?.Invoke(true);
            _questDialogCoroutine = StartCoroutine(ShowVisitDialogThenPopup(questSO, currentStep, activeQuest.currentStepIndex));
        }
        else if (currentStep.objectives != null && currentStep.objectives.Length > 0 && currentStep.objectives[0].objectiveType == ObjectiveType.Bring)
        {
            // Player is at a Bring step — check inventory and complete if they have the required items
            Debug.Log("Quest is at a Bring step, checking if player has required items.");
            OnQuestDialogStateChanged?.Invoke(true);
            _questDialogCoroutine = StartCoroutine(ShowBringDialogThenPopup(questSO, currentStep, activeQuest.currentStepIndex));
        }
        else
        {
            Debug.LogWarning("Quest is not at a visit step or item collection, showing default description.");
        }
    }

    /// <summary>
    /// Called when quest trigger zone is exited.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <param name="npcObject">The NPC GameObject that has the QuestTrigger childed 
    /// (optional, used to resume NPC schedule after quest interaction).</param>
    public void TriggerZoneExited(QuestSO questSO, GameObject npcObject = null)
    {
        // If player walks away during quest dialog, stop coroutine and hide dialog bubble
        if (_questDialogCoroutine != null)
        {
            Debug.Log("Player walked away during quest dialog, stopping coroutine and hiding dialog bubble.");
            StopCoroutine(_questDialogCoroutine);
            _questDialogCoroutine = null;
            UIManager.Instance.HideDialogBubble();
            FinishStoppedQuestItemPickup();
            
            // Notify that dialog is ending
            OnQuestDialogStateChanged?.Invoke(false);
        }

        // Resume NPC schedule when exiting quest zone
        ResumeNPCSchedule();
    }

    /// <summary>
    /// Gets the NPC name from a quest step, or returns a fallback name.
    /// </summary>
    /// <param name="step">The quest step.</param>
    /// <returns>NPC name or fallback string.</returns>
    private string GetNpcNameFromStep(QuestStep step)
    {
        // A QuestNPCSO with a blank name falls through to the next check, which returns the same
        // name.
        if (step?.preparation?.target is QuestNPCSO questNPC && !string.IsNullOrWhiteSpace(questNPC.name))
        {
            return questNPC.name;
        }
        if (step?.preparation?.target != null)
        {
            return step.preparation.target.name;
        }
        return "???";
    }

    /// <summary>
    /// Resumes the NPC schedule if it was paused for quest interaction.
    /// </summary>
    private void ResumeNPCSchedule()
    {
        if (_pausedNPC != null)
        {
            ScheduledNPC npcScheduler = _pausedNPC.GetComponent<ScheduledNPC>();
            if (npcScheduler != null)
            {
                npcScheduler.ResumeSchedule();
                Debug.Log($"[QuestTracker] Resumed schedule for {_pausedNPC.name}");
            }
            _pausedNPC = null;
        }
    }

    /// <summary>
    /// A quest item is taken when the hero steps on it, so a pickup whose dialog was stopped still
    /// moves its quest on, as a pickup without dialog does.
    /// </summary>
    private void FinishStoppedQuestItemPickup()
    {
        foreach (var quest in activeQuests)
        {
            QuestStepPrep prep = quest.GetCurrentStep().preparation;
            if (prep != null && prep.type == QuestStepPrepType.SpawnItem && quest.CurrentStepTriggerObject != null && !quest.CurrentStepTriggerObject.activeSelf)
            {
                MoveQuestToNextStep(quest.questSO);
                return;
            }
        }
    }

    /// <summary>
    /// Shows again a quest item whose step change failed, so it can be picked up again, and lets
    /// the quest triggers fire again.
    /// </summary>
    private void PutBackQuestItemNotPickedUp()
    {
        movingQuestToNextStep = false;
        foreach (var quest in activeQuests)
        {
            QuestStepPrep prep = quest.GetCurrentStep().preparation;
            if (prep != null && prep.type == QuestStepPrepType.SpawnItem && quest.CurrentStepTriggerObject != null)
            {
                quest.CurrentStepTriggerObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Displays quest dialog lines sequentially, waiting for player click on each line. Callers yield
    /// it directly, so it runs inside their coroutine and stops when the dialog is stopped.
    /// </summary>
    /// <param name="successText">Full dialog text with lines separated by newlines.</param>
    /// <param name="npcName">The NPC name for non-<me> lines.</param>
    private IEnumerator ShowDialogLinesCoroutine(string successText, string npcName)
    {
        string heroName = HeroStats.Instance.GetName();
        // Lines are shown one by one; blank lines are skipped and not counted.
        string[] lines = successText.Split('\n');
        int lineIndex = 0;
        
        foreach (string line in lines)
        {
            string trimmedLine = line.Trim();
            if (!string.IsNullOrWhiteSpace(trimmedLine))
            {
                // Check if this is a hero line (enclosed in <me>...</me>)
                bool isHeroLine = trimmedLine.StartsWith("<me>") && trimmedLine.Contains("</me>");

                string currentSpeaker;
                string currentDialog;

                if (isHeroLine)
                {
                    currentSpeaker = heroName;
                    currentDialog = trimmedLine.Replace("<me>", "").Replace("</me>", "").Trim();
                }
                else
                {
                    // Regular NPC line: may have <name> tag at the beginning
                    var nameMatch = System.Text.RegularExpressions.Regex.Match(trimmedLine, @"^<([^>]+)>\s*(.*)$");
                    if (nameMatch.Success)
                    {
                        currentSpeaker = nameMatch.Groups[1].Value;
                        currentDialog = nameMatch.Groups[2].Value.Trim();
                    }
                    else
                    {
                        currentSpeaker = npcName;
                        currentDialog = trimmedLine;
                    }
                }

                // Format speaker with color tags
                string formattedSpeaker = $"<color=#AAAAAA>{currentSpeaker}:</color>";
                string dialogMessage = $"{formattedSpeaker} {currentDialog}";
                dialogMessage += "\n\n<size=90%><color=#aaa><i>Click to continue...</i></color></size>";
                
                // Use long timeout so it doesn't auto-hide; we'll hide it manually after click
                float longTimeout = 9999f;

                if (isHeroLine)
                {
                    UIManager.Instance.ShowPlayerDialogBubble(dialogMessage, longTimeout);
                }
                else
                {
                    UIManager.Instance.ShowDialogBubble(dialogMessage, longTimeout);
                }
                
                // Wait for player to click overlay/bubble
                yield return StartCoroutine(WaitForDialogClick());
                
                lineIndex++;
            }
        }
    }

    /// <summary>
    /// Shows visit dialog then the next-step popup. Called when a Visit step is triggered.
    /// </summary>
    private IEnumerator ShowVisitDialogThenPopup(QuestSO questSO, QuestStep step, int stepIndex)
    {
        string successText = step.objectives[0].successText;
        
        // Display dialog lines sequentially
        if (!string.IsNullOrWhiteSpace(successText))
        {
            yield return ShowDialogLinesCoroutine(successText, GetNpcNameFromStep(step));
        }
        
        // Dialog completed — now show the next-step popup. The dialog is over, so closing the
        // overlay or walking away from here leaves the step to the popup.
        _questDialogCoroutine = null;
        int nextIndex = stepIndex + 1;
        // A null next step means this was the last step, so the quest completes with no popup.
        QuestStep nextStep = (nextIndex < questSO.steps.Length) ? questSO.steps[nextIndex] : null;

        if (nextStep == null)
        {
            ResumeNPCSchedule();
            // Quest complete — notify that overlay can close
            OnQuestDialogStateChanged?.Invoke(false);
            MoveQuestToNextStep(questSO);
            yield break;
        }

        // Falls back to the dialog text when the next step has no objective text.
        string popupMessage = !string.IsNullOrWhiteSpace(nextStep.objective)
            ? nextStep.objective
            : successText;

        ResumeNPCSchedule();

        _popupManager.AddGenericSmallPopup(
            questSO.title + "\nStep " + (stepIndex + 1),
            popupMessage,
            (object questObject, object dummy) =>
            {
                // After player clicks Next, move to the next step and hide overlay
                MoveQuestToNextStepAndHideOverlay(questSO);
            }
        );
    }

    /// <summary>
    /// Shows quest dialog for a Bring step. Checks if player has required items and shows success/failure message.
    /// </summary>
    private IEnumerator ShowBringDialogThenPopup(QuestSO questSO, QuestStep step, int stepIndex)
    {
        QuestObjective objective = step.objectives[0];
        int requiredAmount = objective.requiredAmount;
        
        // Get the item ID from the objective
        string itemId = objective.what != null ? objective.what.guid : "";
        
        // Check if player has enough items
        int playerHasAmount = 0;
        if (!string.IsNullOrEmpty(itemId))
        {
            playerHasAmount = HeroInventory.Instance.GetItemQuantityByItemId(itemId);
        }

        // A missing item reference counts as zero held, so the check fails unless requiredAmount
        // is zero or less.
        bool hasRequiredItems = playerHasAmount >= requiredAmount;

        // Use success or failure text based on whether player has items
        string dialogText = hasRequiredItems ? objective.successText : objective.failureText;
        Debug.Log($"[QuestTracker] Bring objective: player has {playerHasAmount}/{requiredAmount} of {objective.what?.name}");

        // Display dialog lines sequentially
        if (!string.IsNullOrWhiteSpace(dialogText))
        {
            yield return ShowDialogLinesCoroutine(dialogText, GetNpcNameFromStep(step));
        }

        if (!hasRequiredItems)
        {
            // Player doesn't have required amount — show failure popup and stay at current step
            ResumeNPCSchedule();
            
            string itemName = objective.what != null ? objective.what.name : "items";
            string failureMessage = $"You need {requiredAmount} {itemName}.\nYou have {playerHasAmount}.";
            
            _popupManager.AddGenericSmallPopup(
                questSO.title,
                failureMessage,
                (object questObject, object dummy) =>
                {
                    // After player clicks, hide overlay and leave quest tracking unchanged
                    HideQuestOverlay();
                }
            );
            yield break;
        }

        // Player has required items — auto-complete and advance to next step
        int nextIndex = stepIndex + 1;
        QuestStep nextStep = (nextIndex < questSO.steps.Length) ? questSO.steps[nextIndex] : null;

        if (nextStep == null)
        {
            // This was the last step — quest complete
            ResumeNPCSchedule();
            OnQuestDialogStateChanged?.Invoke(false);
            MoveQuestToNextStep(questSO);
            yield break;
        }

        string popupMessage = !string.IsNullOrWhiteSpace(nextStep.objective)
            ? nextStep.objective
            : objective.successText;

        ResumeNPCSchedule();

        _popupManager.AddGenericSmallPopup(
            questSO.title + "\nStep " + (stepIndex + 1),
            popupMessage,
            (object questObject, object dummy) =>
            {
                // After player clicks Next, move to the next step and hide overlay
                MoveQuestToNextStepAndHideOverlay(questSO);
            }
        );
    }

    /// <summary>
    /// Shows a popup for a Gather step once the player collects the required amount of items.
    /// Called from ReportObjectiveProgress when gather or kill objectives are completed.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <param name="currentStep">Current quest step.</param>
    /// <param name="stepIndex">Current step index.</param>
    private void ShowGatherCompletedPopup(QuestSO questSO, QuestStep currentStep, int stepIndex)
    {
        int nextIndex = stepIndex + 1;
        QuestStep nextStep = (nextIndex < questSO.steps.Length) ? questSO.steps[nextIndex] : null;

        if (nextStep == null)
        {
            // Quest complete
            MoveQuestToNextStep(questSO);
            return;
        }

        string popupMessage = !string.IsNullOrWhiteSpace(nextStep.objective)
            ? nextStep.objective
            : "Continue your quest.";

        // The popup title uses nextIndex, the one-based number of the finished step, matching the
        // "Step N" label of the other popups.
        _popupManager.AddGenericSmallPopup(
            questSO.title + "\nStep " + (nextIndex),
            popupMessage,
            (object questObject, object dummy) =>
            {
                // Unlike the visit and bring popups, this does not fire the dialog-ended event,
                // since no dialog overlay was opened for gather or kill steps.
                MoveQuestToNextStep(questSO);
            }
        );
    }

    /// <summary>
    /// Waits until the player clicks on the dialog overlay or bubble.
    /// </summary>
    private IEnumerator WaitForDialogClick()
    {
        bool clicked = false;
        System.Action onClick = () => clicked = true;
        // The handler is removed only after a click; a coroutine stopped while waiting leaves it
        // attached, and a later click just sets an unused flag.
        UIManager.Instance.OnDialogBubbleClicked += onClick;
        
        while (!clicked)
        {
            yield return null;
        }
        
        UIManager.Instance.OnDialogBubbleClicked -= onClick;
    }

    /// <summary>
    /// Called when player clicks the dialog overlay behind the bubble.
    /// Triggers the dialog bubble's click action to progress the dialog.
    /// </summary>
    private void HandleOverlayClick()
    {
        Debug.Log("[QuestTracker] Overlay clicked, progressing dialog");
        UIManager.Instance.TriggerDialogBubbleClick();
    }

    /// <summary>
    /// Called when player clicks the close button on the dialog overlay.
    /// Cancels the current dialog without progressing and stops the quest's dialog coroutine.
    /// </summary>
    private void HandleOverlayClose()
    {
        Debug.Log("[QuestTracker] Overlay close button clicked, canceling dialog");
        
        // Stop the quest dialog coroutine and hide the dialog bubble
        if (_questDialogCoroutine != null)
        {
            StopCoroutine(_questDialogCoroutine);
            _questDialogCoroutine = null;
            FinishStoppedQuestItemPickup();
        }
        
        UIManager.Instance.HideDialogBubble();
        
        // Close the overlay
        if (questDialogOverlay != null)
        {
            questDialogOverlay.Hide();
        }

        ResumeNPCSchedule();
        
        // Notify that dialog has ended
        OnQuestDialogStateChanged?.Invoke(false);
    }

    /// <summary>
    /// Called when quest dialog starts or ends. Shows/hides the dialog overlay behind the bubble.
    /// </summary>
    private void HandleDialogStateChanged(bool dialogActive)
    {
        if (questDialogOverlay == null)
        {
            return;
        }

        if (dialogActive)
        {
            Debug.Log("[QuestTracker] Dialog started, showing overlay");
            questDialogOverlay.Show();
        }
        else
        {
            Debug.Log("[QuestTracker] Dialog ended, hiding overlay");
            questDialogOverlay.Hide();
        }
    }

    /// <summary>
    /// Called when player kills an NPC (via damage). Checks if the killed NPC is a kill target for any active quests.
    /// </summary>
    private void HandlePlayerKilledNPC(CharacterSO npcSO)
    {
        Debug.Log($"[QuestTracker] Player killed NPC: {npcSO.name}");
        
        if (_activeKillTargets.Count == 0)
        {
            Debug.Log($"[QuestTracker] No active kill objectives, skipping");
            return;
        }
        
        // Check if this NPC is a kill target for any active quest
        if (_activeKillTargets.Contains(npcSO))
        {
            Debug.Log($"[QuestTracker] {npcSO.name} matches a kill objective - reporting progress");
            ReportObjectiveProgress(npcSO);
        }
        else
        {
            Debug.Log($"[QuestTracker] {npcSO.name} is not a kill target for any active quest");
        }
    }

    /// <summary>
    /// Wrapper for MoveQuestToNextStep that also hides the quest dialog overlay.
    /// Used as a callback after a visit step dialog+popup completes.
    /// </summary>
    private void MoveQuestToNextStepAndHideOverlay(object questObject, object dummy = null)
    {
        // Notify that dialog has ended
        OnQuestDialogStateChanged?.Invoke(false);

        // Move to the next quest step
        MoveQuestToNextStep(questObject, dummy);
    }

    /// <summary>
    /// Hides the quest dialog overlay without changing quest state.
    /// Used when player hasn't met the quest objective requirement.
    /// </summary>
    private void HideQuestOverlay(object dummy1 = null, object dummy2 = null)
    {
        Debug.Log("[QuestTracker] Hiding quest overlay (popup dismissed)");
        OnQuestDialogStateChanged?.Invoke(false);
    }

    /// <summary>
    /// Shows quest dialog (if step 0 has one), then the acceptance modal.
    /// </summary>
    private IEnumerator ShowQuestDialogThenModal(QuestSO questSO)
    {
        // Check if step 0 has a dialog to display
        QuestStep step0 = (questSO.steps != null && questSO.steps.Length > 0) ? questSO.steps[0] : null;
        
        if (step0 != null && step0.objectives != null && step0.objectives.Length > 0)
        {
            // Use successText from the objective for dialog display
            string successText = step0.objectives[0].successText;
            
            if (!string.IsNullOrWhiteSpace(successText))
            {
                // Display dialog lines sequentially
                yield return ShowDialogLinesCoroutine(successText, GetNpcNameFromStep(step0));
            }
        }

        // Dialog completed (or skipped) — now show the acceptance modal
        string modalDescription = !string.IsNullOrWhiteSpace(questSO.description) ? questSO.description : (step0 != null ? step0.objective : "");

        ResumeNPCSchedule();

        _popupManager.AddYesNoModal(
            (object questObj, object dummy) => { AcceptQuestAndHideOverlay(questSO, null); },
            "New Quest: " + questSO.title,
            modalDescription,
            "Do you want to accept this quest?",
            (object dummy1, object dummy2) => { RejectQuestAndHideOverlay(); }
        );
    }

    /// <summary>
    /// Wrapper for AcceptQuest that also hides the overlay after acceptance.
    /// Used for quests that require modal acceptance.
    /// </summary>
    private void AcceptQuestAndHideOverlay(object questObj, object dummy)
    {
        // Notify that dialog has ended
        OnQuestDialogStateChanged?.Invoke(false);

        // Accept the quest
        AcceptQuest(questObj, dummy);
    }

    /// <summary>
    /// Called when player rejects a modal quest. Hides the dialog overlay.
    /// </summary>
    private void RejectQuestAndHideOverlay(object dummy1 = null, object dummy2 = null)
    {
        Debug.Log("[QuestTracker] Quest rejected, hiding overlay");
        OnQuestDialogStateChanged?.Invoke(false);
    }

    /// <summary>
    /// Called when player accepts a quest.
    /// </summary>
    /// <param name="questObj">Quest object.</param>
    /// <param name="dummy">Dummy variable required by Yes/No Modal.</param>
    public void AcceptQuest(object questObj, object dummy)
    {
        Debug.Log("AcceptQuest...");

        // Get quest object
        QuestSO questSO = questObj as QuestSO;

        // failsafe
        if (questSO == null)
        {
            Debug.LogError("QuestSO is null, cannot accept quest.");
            // Notify that dialog has ended even if acceptance failed
            OnQuestDialogStateChanged?.Invoke(false);
            return;
        }

        // Guard against double-acceptance (can happen if popup is triggered multiple times)
        ActiveQuest existingQuest = GetActiveQuest(questSO);
        // A quest already past step 0 counts as accepted; a quest at step 0 may be accepted, which
        // is the normal case.
        if (existingQuest != null && existingQuest.currentStepIndex > 0)
        {
            Debug.LogWarning($"Quest '{questSO.title}' is already accepted (at step {existingQuest.currentStepIndex}). Ignoring accept request.");
            return;
        }

        // Advances locally before the server call returns; only this path skips waiting for the
        // API, so the local step can be ahead of the backend if the POST fails.
        MoveQuestToNextStepInternal(questSO);
        
        // Save the quest to the API with step 0 -> 1 (accepting quest means starting step 1)
        SaveQuestProgressToAPI(questSO, 0, 1);

        // Show Quest tutorial panel on first quest acceptance
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.CheckAndShowTutorial("FollowTheMarker");
        }
    }

    /// <summary>
    /// Called when player reaches next step/goal to move to next quest step/goal and update/teardown. Will need updating
    /// for multiple objectives.
    /// </summary>
    /// <param name="questObject">Quest scriptable object.</param>
    public void MoveQuestToNextStep(object questObject, object dummy = null)
    {
        // Direct cast: a non-QuestSO object throws here rather than being rejected like in
        // AcceptQuest.
        QuestSO questSO = (QuestSO)questObject;
        Debug.Log("MoveQuestToNextStep: " + questSO.title);

        ActiveQuest? questToAdvance = GetActiveQuest(questSO);
        if (questToAdvance == null){
            Debug.LogError("Trying to move to next step of inactive quest: " + questSO.title);
            return;
        }

        int previousStep = questToAdvance.currentStepIndex;
        int newStep = previousStep + 1;

        // Check if current step is a Bring objective
        QuestStep currentStep = questToAdvance.questSO.steps[previousStep];
        bool isBringObjective = currentStep.objectives != null && currentStep.objectives.Length > 0 && 
                                currentStep.objectives[0].objectiveType == ObjectiveType.Bring;

        var currentStepType = currentStep.objectives != null && currentStep.objectives.Length > 0 ? currentStep.objectives[0].objectiveType.ToString() : "N/A";
        Debug.Log($"[QuestTracker] Current step index: {previousStep}, Bring objective: {isBringObjective}");
        Debug.Log($"[QuestTracker] Current step objectives: {currentStep.objectives?.Length}, First objective type: {currentStepType}");

        // If this is a Bring objective, call backend to consume items
        if (isBringObjective)
        {
            Debug.Log($"[QuestTracker] Bring objective - consuming items before advancing");
            // Bring steps make three round trips in sequence: first a same-step call
            // (previousStep→previousStep) that lets the backend consume items, then either a
            // completion or an advance call. Nothing local changes until the last call succeeds.
            SaveQuestProgressToAPI(questSO, previousStep, previousStep, onSuccess: () => {
                // After items are consumed, advance to next step
                if (previousStep >= questToAdvance.questSO.steps.Length - 1)
                {
                    SaveQuestProgressToAPI(questSO, previousStep, -1, onSuccess: () =>
                    {
                        CompleteQuestInternal(questSO);
                    });
                }
                else
                {
                    SaveQuestProgressToAPI(questSO, previousStep, newStep, onSuccess: () =>
                    {
                        MoveQuestToNextStepInternal(questSO);
                    });
                }
            });
            return;
        }

        // Standard step advancement (non-Bring objectives)
        if (previousStep >= questToAdvance.questSO.steps.Length - 1)
        {
            SaveQuestProgressToAPI(questSO, previousStep, -1, onSuccess: () =>
            {
                CompleteQuestInternal(questSO);
            });
            return;
        }

        // Save step progression to the API, then move to next step on success
        SaveQuestProgressToAPI(questSO, previousStep, newStep, onSuccess: () =>
        {
            MoveQuestToNextStepInternal(questSO);
        });
    }

    /// <summary>
    /// Internal method: advances quest to next step without API call (called after API succeeds).
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    private void MoveQuestToNextStepInternal(QuestSO questSO)
    {
        // Flag to prevent other entered zone triggers from firing during transition
        movingQuestToNextStep = true;

        // Get original current quest to see if this was the current quest
        ActiveQuest? originalCurrentQuest = currentQuest;

        // Get quest to move forward
        ActiveQuest? questToAdvance = GetActiveQuest(questSO);
        bool wasCurrentQuest = originalCurrentQuest != null && originalCurrentQuest.questSO.questID == questSO.questID;

        if (questToAdvance == null){
            Debug.LogError("Trying to move to next step of inactive quest: " + questSO.title);
            movingQuestToNextStep = false;
            return;
        }

        // Set current quest as one to advance to make small refactors easier
        currentQuest = questToAdvance;
        
        int previousStep = currentQuest.currentStepIndex;

        // Tear down current step
        currentStepTearDown();

        // Advance quest step
        currentQuest.currentStepIndex += 1;
        Debug.Log("currentQuest.currentStepIndex: " + currentQuest.currentStepIndex);

        // Set up next quest step
        currentQuest.CurrentStepTriggerObject = currentStepSetUp();
        SetupCustomPointerObject(currentQuest);

        // Grant step reward if one exists for this step
        QuestStep completedStep = questSO.steps[previousStep];
        if (completedStep.reward != null && HasAnyReward(completedStep.reward))
        {
            GrantStepReward(questSO, completedStep, previousStep);
        }

        // Rebuilt after the index changes so gather and kill tracking follows the new step's
        // objectives.
        RebuildObjectivesCache();

        // Only update UI if this quest is the current tracked quest
        if (wasCurrentQuest)
        {
            // Update UI - Quest remains as current
            updateCurrentQuestTracker(currentQuest);
            UpdateMinimapTargetForQuest(currentQuest);
        }
        else if (originalCurrentQuest == null)
        {
            // No quest was tracked — this quest becomes the tracked quest
            updateCurrentQuestTracker(currentQuest);
            UpdateMinimapTargetForQuest(currentQuest);
            PlayerPrefs.SetString("TrackedQuestID", currentQuest.questSO.questID);
            PlayerPrefs.Save();
            OnTrackedQuestChanged?.Invoke();
        }
        else
        {
            // Restore original current quest
            currentQuest = originalCurrentQuest;
            UpdateMinimapTargetForQuest(originalCurrentQuest);
        }

        movingQuestToNextStep = false;
        OnActiveQuestsUpdated?.Invoke();
    }

    /// <summary>
    /// Internal method: completes a quest without API call (called after API succeeds).
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    private void CompleteQuestInternal(QuestSO questSO)
    {
        Debug.Log("Quest completed: " + questSO.title);

        // Grab the active quest instance so we can clean up its scene objects
        ActiveQuest? questToRemove = GetActiveQuest(questSO);
        if (questToRemove == null)
        {
            Debug.LogError("Cannot complete quest " + questSO.title + " - not found in active quests");
            return;
        }

        bool wasCurrentQuest = currentQuest != null && currentQuest.questSO.questID == questSO.questID;

        // Temporarily set current quest to the quest being completed for teardown
        ActiveQuest? originalCurrentQuest = currentQuest;
        currentQuest = questToRemove;

        // Tear down all scene objects for this quest (trigger objects, spawned NPCs, pointers)
        currentStepTearDown();

        // Clear the minimap target if set
        if (MinimapController.Instance != null)
        {
            MinimapController.Instance.ClearQuestTarget();
        }

        // Build reward text
        string rewardText = BuildRewardText(questSO.reward);
        Sprite rewardItemSprite = questSO.reward.item != null ? questSO.reward.item.image : null;
        
        // Quest rewards are granted only when the player dismisses this popup, not when the quest
        // completes.
        _popupManager.AddQuestCompletePopup(
            "QUEST COMPLETED",
            questSO.title + "\n\n" + rewardText,
            rewardItemSprite,
            (object questObject, object dummy) =>
            {
                GrantQuestRewards(questSO);
            }
        );

        // Remove from canonical active quests list
        activeQuests.Remove(questToRemove);

        // Cleared here as well, since a completed item pickup set it and completion never goes
        // through MoveQuestToNextStepInternal.
        movingQuestToNextStep = false;

        RebuildObjectivesCache();

        Debug.Log($"[QuestTracker] Quest removed from activeQuests. Remaining active: {activeQuests.Count}");

        // Notify UI that quest completed
        InitQuests initQuests = FindObjectOfType<InitQuests>();
        if (initQuests != null)
        {
            Debug.Log("[QuestTracker] Found InitQuests, calling AddCompletedQuest...");
            initQuests.AddCompletedQuest(questSO);
        }
        else
        {
            Debug.LogError("[QuestTracker] ❌ InitQuests not found! Completed quest won't be added to UI list");
        }

        Debug.Log("[QuestTracker] Firing OnQuestCompleted event for: " + questSO.title);
        OnQuestCompleted?.Invoke(questSO);

        // Restore/clear current quest based on whether this was the current quest
        if (wasCurrentQuest)
        {
            // This was the current quest - clear it from the tracker
            currentQuest = null;
            
            // Delete the quest ID from PlayerPrefs since no quest is tracked anymore
            PlayerPrefs.DeleteKey("TrackedQuestID");
            PlayerPrefs.Save();
            
            updateCurrentQuestTracker(null);
        }
        else
        {
            // Restore previous current quest and its minimap target, cleared by the teardown above
            currentQuest = originalCurrentQuest;
            UpdateMinimapTargetForQuest(originalCurrentQuest);
        }
    }

    private string BuildRewardText(QuestReward reward)
    {
        List<string> rewards = new List<string>();

        if (reward.experience > 0)
        {
            rewards.Add($"{reward.experience} XP");
        }

        if (reward.gold > 0)
        {
            rewards.Add($"{reward.gold} Gold");
        }

        if (reward.item != null)
        {
            // The ?? operator does not detect Unity's overloaded null, so a destroyed item object
            // can reach this line.
            rewards.Add(reward.item.name ?? "");
        }

        return rewards.Count > 0 ? "Rewards:\n" + string.Join("\n", rewards) : "";
    }

    /// <summary>
    /// Check if a QuestReward has any valid values (non-zero experience, gold, or item).
    /// </summary>
    private bool HasAnyReward(QuestReward reward)
    {
        // A reward with only negative or zero values counts as no reward.
        return reward != null && (reward.experience > 0 || reward.gold > 0 || reward.item != null);
    }

    /// <summary>
    /// Grant rewards for a completed quest step to the hero.
    /// Called when moving to next step after step objective is completed.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <param name="step">The quest step that was just completed.</param>
    /// <param name="stepIndex">The index of the completed step.</param>
    private void GrantStepReward(QuestSO questSO, QuestStep step, int stepIndex)
    {
        Debug.Log($"[QuestTracker] Granting step reward for quest '{questSO.title}' step {stepIndex + 1}");

        // Grant experience
        if (step.reward.experience > 0)
        {
            Debug.Log($"[QuestTracker] Granting {step.reward.experience} XP");
            heroStats.AddExp(step.reward.experience);
            if (XPFlyFxSpawner.Instance != null)
            {
                Vector3 heroPos = _heroTransform != null ? _heroTransform.position : Vector3.zero;
                XPFlyFxSpawner.Instance.Fly(step.reward.experience, heroPos);
            }
        }

        // Grant gold
        if (step.reward.gold > 0)
        {
            Debug.Log($"[QuestTracker] Granting {step.reward.gold} gold");
            heroStats.incrementNumericStat("gold", step.reward.gold);
        }

        // Grant item (collectibles are already synced by the backend API)
        if (step.reward.item != null)
        {
            Debug.Log($"[QuestTracker] Step has item reward: {step.reward.item.name} (GUID: {step.reward.item.guid}). Item will be granted by backend.");
        }
    }

    private void updateCurrentQuestTracker(ActiveQuest? currentQuest = null)
    {
        // Quests at step 0 are only offered, so the tracker panel stays hidden for them just as
        // for null.
        if (currentQuest == null || currentQuest.currentStepIndex == 0)
        {
            activeQuestWrapper.SetActive(false);
            return;
        }

        activeQuestWrapper.SetActive(true);
        activeQuestTitle.text = currentQuest.questSO.title;

        QuestStep currentStep = currentQuest.GetCurrentStep();
        ObjectiveProgress[] progress = currentQuest.GetCurrentStepProgress();

        // Step 0 is the offer step, so the displayed count leaves it out; e.g. 5 steps shows "Step
        // 2/4" at index 2.
        string stepText = "Step " + currentQuest.currentStepIndex + "/" + (currentQuest.questSO.steps.Length - 1);

        // Show progress for tracked objectives
        if (currentStep.objectives != null && currentStep.objectives.Length > 0)
        {
            QuestObjective firstObjective = currentStep.objectives[0];
            // Counters appear only when more than one unit is required; a single-unit objective
            // shows the step text instead.
            if (firstObjective.objectiveType == ObjectiveType.Gather && firstObjective.requiredAmount > 1)
            {
                int currentAmount = progress != null && progress.Length > 0 ? progress[0].currentAmount : 0;
                string itemName = firstObjective.what != null ? firstObjective.what.name : "";
                stepText += $": Gather {itemName} ({currentAmount}/{firstObjective.requiredAmount})";
            }
            else if (firstObjective.objectiveType == ObjectiveType.Kill && firstObjective.requiredAmount > 1)
            {
                int currentAmount = progress != null && progress.Length > 0 ? progress[0].currentAmount : 0;
                string targetName = firstObjective.what != null ? firstObjective.what.name : "";
                stepText += $": Kill {targetName} ({currentAmount}/{firstObjective.requiredAmount})";
            }
            else if (!string.IsNullOrEmpty(currentStep.objective))
            {
                stepText += ": " + currentStep.objective;
            }
        }
        else if (!string.IsNullOrEmpty(currentStep.objective))
        {
            stepText += ": " + currentStep.objective;
        }

        activeQuestStepInfo.text = stepText;
    }

    /// <summary>
    /// Grants rewards to the hero.
    /// </summary>
    /// <param name="questObject">Quest scriptable object.</param>
    public void GrantQuestRewards(object questObject, object dummy = null)
    {
        QuestSO questSO = (QuestSO)questObject;

        Debug.Log("Granting rewards for quest: " + questSO.title);

        // Add experience to hero
        heroStats.AddExp(questSO.reward.experience);

        // Add gold to hero
        heroStats.incrementNumericStat("gold", questSO.reward.gold);

        // Play XP fly FX
        if (XPFlyFxSpawner.Instance != null && questSO.reward.experience > 0)
        {
            Vector3 heroPos = _heroTransform != null ? _heroTransform.position : Vector3.zero;
            XPFlyFxSpawner.Instance.Fly(questSO.reward.experience, heroPos);
        }
        
        // Collectibles are granted by the backend when the quest is completed
        // (the /quest/completeQuest API endpoint grants items)
    }

    public ActiveQuest GetActiveQuest(QuestSO questSO)
    {
        return activeQuests.Find(q => q.questSO.questID == questSO.questID);
    }

    private void currentStepTearDown()
    {
        // Clear minimap quest target if set
        if (MinimapController.Instance != null)
        {
            MinimapController.Instance.ClearQuestTarget();
        }

        // Also destroy custom pointer object if it exists
        if (currentQuest.CurrentStepPointerObject != null)
        {
            Destroy(currentQuest.CurrentStepPointerObject);
            currentQuest.CurrentStepPointerObject = null;
        }

        // Remove markers and icons from trigger object
        QuestStepPrep prep = currentQuest.GetCurrentStep().preparation;
        // Location, NPC and item steps return their scene object; a null here means setup was
        // skipped or failed and there is nothing to clean up.
        if (currentQuest.CurrentStepTriggerObject == null)
        {
            Debug.Log("[QuestTracker] No CurrentStepTriggerObject to tear down");
            return;
        }

        // SpawnItem and None have no case: the item was already deactivated on pickup and its
        // markers stay on it.
        switch (prep.type)
        {
            case QuestStepPrepType.ActivateLocation:
            case QuestStepPrepType.ActivateNPC:
            case QuestStepPrepType.SpawnNPC:
                // Deactivate all markers and triggers
                foreach (Transform child in currentQuest.CurrentStepTriggerObject.transform)
                {
                    // Check if this child is a marker or trigger
                    if (child.name.Contains("QuestMarker") || child.name.Contains("QuestTrigger"))
                    {
                        Debug.Log("Deactivating child: " + child.name);
                        child.gameObject.SetActive(false);
                    }
                }

                NPCdynamic npcDynamicComponent = currentQuest.CurrentStepTriggerObject.GetComponent<NPCdynamic>();
                if (npcDynamicComponent != null)
                {
                    npcDynamicComponent.HideQuestDialogIcon();
                }
                else
                {
                    Transform fallbackIcon = currentQuest.CurrentStepTriggerObject.transform.Find("QuestDialogIcon");
                    if (fallbackIcon != null)
                    {
                        Destroy(fallbackIcon.gameObject);
                    }
                }
                break;
        }
    }

    private GameObject currentStepSetUp()
    {
        QuestStep currentStep = currentQuest.GetCurrentStep();
        
        // Check world gating FIRST: quest step can specify worldId, or use quest's worldId as fallback (0=no restriction, 10=Twilight Isle)
        int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
        // A step's worldId overrides the quest's; 0 on both means no world restriction.
        int requiredWorldId = currentStep.worldId != 0 ? currentStep.worldId : currentQuest.questSO.worldId;
        
        // When the player is in the wrong world no scene objects are created and null is returned,
        // so the step gets no trigger object until it is set up again.
        if (requiredWorldId != 0 && currentWorldId != requiredWorldId)
        {
            Debug.Log($"[Quest: {currentQuest.questSO.title}] Skipping step setup - step is for world {requiredWorldId}, but player is in world {currentWorldId}");
            if (MinimapController.Instance != null)
            {
                // Prioritize passages (FindPassageToWorld) first, then fall back to ports
                GameObject passageTarget = FindPassageToWorld(requiredWorldId);
                if (passageTarget != null)
                {
                    Debug.Log($"[Quest: {currentQuest.questSO.title}] Pointing minimap to passage leading to world {requiredWorldId}");
                    MinimapController.Instance.SetQuestTarget(passageTarget.transform.position);
                }
                else
                {
                    // Fallback to ports if no passage exists
                    GameObject portTarget = FindPortToWorld(requiredWorldId, currentWorldId);
                    if (portTarget != null)
                    {
                        Debug.Log($"[Quest: {currentQuest.questSO.title}] Pointing minimap to port leading to world {requiredWorldId}");
                        MinimapController.Instance.SetQuestTarget(portTarget.transform.position);
                    }
                    else
                    {
                        Debug.LogWarning($"[Quest: {currentQuest.questSO.title}] No passage or port found leading to world {requiredWorldId}");
                        MinimapController.Instance.ClearQuestTarget();
                    }
                }
            }
            return null;
        }

        QuestStepPrep prep = currentStep.preparation;

        string invalidReason;
        if (!prep.IsValid(out invalidReason))
        {
            Debug.LogError($"[Quest: {currentQuest.questSO.title}] Invalid quest step preparation! {invalidReason}");
            Debug.LogError($"Skipping step setup for step {currentQuest.currentStepIndex}. Please fix the quest configuration in the ScriptableObject.");
            return null;
        }

        switch (prep.type)
        {
            case QuestStepPrepType.None:
                Debug.Log("Quest step has no preparation setup (type: None)");
                break;

            case QuestStepPrepType.ActivateLocation:
                Debug.Log("Activating Location or Area Mine...");
                GameObject targetObject = null;
                bool isAreaMine = false;
                
                // Check works regardless of prep.targetType value issues
                if (prep.target is MineSO areaMineSO)
                {
                    Debug.Log("Target is Area Mine: " + areaMineSO.name);
                    targetObject = WorldProps.GetAreaMineBySO(areaMineSO);
                    // Mines get a marker but no QuestTrigger because they fire the quest through
                    // their own collider.
                    isAreaMine = true; // Mines use their own collider, no trigger needed
                    
                    if (targetObject == null)
                    {
                        Debug.LogError($"[Quest: {currentQuest.questSO.title}] Area mine not found for preparation target: {areaMineSO?.name ?? "null"}");
                        return null;
                    }
                }
                else if (prep.target is LocationSO locationSO)
                {
                    Debug.Log("Target is Location: " + locationSO.name);
                    targetObject = WorldProps.GetLocationBySO(locationSO);
                    
                    if (targetObject == null)
                    {
                        Debug.LogError($"[Quest: {currentQuest.questSO.title}] Location not found for preparation target: {locationSO?.name ?? "null"}");
                        return null;
                    }
                }
                else
                {
                    Debug.LogError($"[Quest: {currentQuest.questSO.title}] Invalid target type for ActivateLocation: {prep.target?.GetType().Name ?? "null"}. Expected LocationSO or MineSO.");
                    return null;
                }

                GameObject marker = UnityEngine.Object.Instantiate(questMarkerPrefab, targetObject.transform);
                MakeMarkerGreen(marker);

                // Align quest marker Y with the location marker so they don't stack or misalign
                LocationMarker locationMarker = targetObject.GetComponentInChildren<LocationMarker>();
                // The second check avoids matching the quest marker itself if it carries a
                // LocationMarker.
                if (locationMarker != null && locationMarker.gameObject != marker)
                {
                    // Position the quest marker at the same Y as the location marker
                    marker.transform.localPosition = locationMarker.transform.localPosition;
                    Debug.Log($"[QuestTracker] Quest marker aligned with existing location marker at Y={locationMarker.transform.localPosition.y}");
                }

                // Create a proximity trigger for non-Mine targets (Mines already have their own physical collider trigger)
                if (!isAreaMine)
                {
                    GameObject triggerObject = Instantiate(questTriggerPrefab);
                    QuestTrigger trigger = triggerObject.GetComponent<QuestTrigger>();
                    trigger.transform.SetParent(targetObject.transform, false);
                    Debug.Log("!!! quest Trigger added to: " + targetObject.name);

                    trigger.questSO = currentQuest.questSO;
                }
                else
                {
                    Debug.Log("!!! Area mine '" + targetObject.name + "' will use its own collider for quest triggering (no separate QuestTrigger needed)");
                }

                return targetObject;

            case QuestStepPrepType.ActivateNPC:
                // NPC already exists in the scene - just activate it
                QuestNPCSO existingQuestNPC = (QuestNPCSO)prep.target;
                GameObject existingNPCObject = WorldProps.GetSceneNPCBySO(existingQuestNPC);

                if (existingNPCObject == null)
                {
                    Debug.LogWarning($"[Quest: {currentQuest.questSO.title}] ActivateNPC could not find '{existingQuestNPC.name}' in the scene — falling back to spawning.");
                    // Same key format as SpawnNPC, so a fallback NPC and a spawned NPC for the
                    // same quest and name share one entry.
                    string fallbackNpcKey = currentQuest.questSO.title + "_NPC_" + existingQuestNPC.name;
                    // Unity's overloaded == treats a destroyed object as null, so a cached but
                    // destroyed NPC is spawned again.
                    if (!instantiatedNPCs.TryGetValue(fallbackNpcKey, out GameObject fallbackNPC) || fallbackNPC == null)
                    {
                        if (existingQuestNPC.characterSO != null && defaultQuestNPCPrefab != null)
                        {
                            Debug.Log($"[QuestTracker] ActivateNPC fallback - spawning with CharacterSO: {existingQuestNPC.characterSO.name}");
                            NPCdynamic npcDynamic = Instantiate(defaultQuestNPCPrefab, new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                            npcDynamic.Init(existingQuestNPC.characterSO, null, prep.x, prep.y, existingQuestNPC.facing);
                            npcDynamic.ChangeState("idle");
                            fallbackNPC = npcDynamic.gameObject;
                        }
                        else if (existingQuestNPC.npc != null)
                        {
                            Debug.Log("[QuestTracker] ActivateNPC fallback - spawning with GameObject prefab");
                            fallbackNPC = Instantiate(existingQuestNPC.npc, new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                            // A prefab without a Character is replaced only when both defaults are
                            // set; otherwise the prefab instance is kept as it is.
                            if (fallbackNPC.GetComponent<Character>() == null && defaultQuestNPCPrefab != null && defaultQuestNPCCharacterSO != null)
                            {
                                Debug.Log("[QuestTracker] GameObject prefab missing Character - replacing with default NPCdynamic");
                                Destroy(fallbackNPC);
                                NPCdynamic npcDynamic = Instantiate(defaultQuestNPCPrefab, new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                                npcDynamic.Init(defaultQuestNPCCharacterSO, null, prep.x, prep.y, existingQuestNPC.facing);
                                npcDynamic.ChangeState("idle");
                                fallbackNPC = npcDynamic.gameObject;
                            }
                        }
                        else if (defaultQuestNPCPrefab != null && defaultQuestNPCCharacterSO != null)
                        {
                            Debug.LogWarning($"[QuestTracker] ActivateNPC '{existingQuestNPC.name}' has no CharacterSO/GameObject - using QuestTracker default settings");
                            NPCdynamic npcDynamic = Instantiate(defaultQuestNPCPrefab, new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                            npcDynamic.Init(defaultQuestNPCCharacterSO, null, prep.x, prep.y, existingQuestNPC.facing);
                            npcDynamic.ChangeState("idle");
                            fallbackNPC = npcDynamic.gameObject;
                        }
                        else
                        {
                            Debug.LogError($"[QuestTracker] ActivateNPC '{existingQuestNPC.name}' not found in scene and no fallback available!");
                            Debug.LogError($"[QuestTracker] Either add a WorldNPC component to the scene NPC, OR assign CharacterSO/GameObject to the QuestNPCSO, OR configure QuestTracker defaults.");
                            return null;
                        }
                        instantiatedNPCs[fallbackNpcKey] = fallbackNPC;
                    }
                    fallbackNPC.SetActive(true);
                    return AttachQuestNPCMarkerAndTrigger(fallbackNPC, currentQuest.questSO);
                }

                existingNPCObject.SetActive(true);
                return AttachQuestNPCMarkerAndTrigger(existingNPCObject, currentQuest.questSO);

            case QuestStepPrepType.SpawnNPC:
                QuestNPCSO questNPC = (QuestNPCSO)prep.target;

                // Unique key for this NPC instance within the quest
                string npcKey = currentQuest.questSO.title + "_NPC_" + questNPC.name;
                Character characterToUse = null;

                if (!instantiatedNPCs.TryGetValue(npcKey, out GameObject existingNPC) || existingNPC == null)
                {
                    Debug.Log("Creating new NPC: " + npcKey);

                    GameObject npcObject;

                    // Priority 1: Check if QuestNPCSO has CharacterSO (preferred - faster instantiation)
                    if (questNPC.characterSO != null && defaultQuestNPCPrefab != null)
                    {
                        Debug.Log($"[QuestTracker] Spawning NPC using CharacterSO: {questNPC.characterSO.name}");
                        NPCdynamic npcDynamic = Instantiate(defaultQuestNPCPrefab, 
                            new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                        npcDynamic.Init(questNPC.characterSO, null, prep.x, prep.y, questNPC.facing);
                        npcDynamic.ChangeState("idle");
                        npcObject = npcDynamic.gameObject;
                        characterToUse = npcDynamic;
                    }
                    // Priority 2: Fall back to GameObject prefab, with Character component check
                    else if (questNPC.npc != null)
                    {
                        Debug.Log($"[QuestTracker] Spawning NPC using GameObject prefab: {questNPC.npc.name}");
                        npcObject = Instantiate(questNPC.npc,
                            new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                        
                        characterToUse = npcObject.GetComponent<Character>();
                        
                        // If prefab has no Character component, auto-replace with NPCdynamic + default CharacterSO
                        if (characterToUse == null && defaultQuestNPCPrefab != null && defaultQuestNPCCharacterSO != null)
                        {
                            Debug.Log("[QuestTracker] GameObject prefab missing Character - replacing with NPCdynamic and default CharacterSO");
                            Destroy(npcObject);
                            NPCdynamic npcDynamic = Instantiate(defaultQuestNPCPrefab,
                                new Vector3(prep.x, prep.y, 0), Quaternion.identity, _npcsParent);
                            npcDynamic.Init(defaultQuestNPCCharacterSO, null, prep.x, prep.y, questNPC.facing);
                            npcDynamic.ChangeState("idle");
                            npcObject = npcDynamic.gameObject;
                            characterToUse = npcDynamic;
                        }
                    }
                    else
                    {
                        Debug.LogError($"[QuestTracker] QuestNPCSO '{questNPC.name}' has neither CharacterSO nor GameObject assigned!");
                        return null;
                    }

                    instantiatedNPCs[npcKey] = npcObject;
                    existingNPC = npcObject;
                }
                else
                {
                    Debug.Log("Reusing existing NPC: " + npcKey);
                    characterToUse = existingNPC.GetComponent<Character>();
                }

                existingNPC.SetActive(true);
                Debug.Log($"SpawnNPC: spawned '{existingNPC.name}' for quest '{currentQuest.questSO.title}' at position ({prep.x}, {prep.y})");
                Debug.Log($"GameObject active: {existingNPC.activeInHierarchy}, strollOnSpawn: {prep.strollOnSpawn}");

                // Add stroller behavior if requested
                if (prep.strollOnSpawn)
                {
                    // strollOnSpawn needs a Character; without one the NPC still spawns but does
                    // not stroll.
                    if (characterToUse == null)
                    {
                        Debug.LogError($"[QuestTracker] ❌ Cannot add strolling behavior to '{existingNPC.name}'!");
                        Debug.LogError($"[QuestTracker] The QuestNPCSO '{questNPC.name}' needs a CharacterSO or GameObject with Character component.");
                        Debug.LogError($"[QuestTracker] To fix:");
                        Debug.LogError($"  1. Assign a CharacterSO to the QuestNPCSO (preferred), OR");
                        Debug.LogError($"  2. Assign defaultQuestNPCPrefab + defaultQuestNPCCharacterSO in QuestTracker inspector, OR");
                        Debug.LogError($"  3. Uncheck 'strollOnSpawn' for this quest step.");
                    }
                    else if (existingNPC.GetComponent<NpcStrollerBehaviour>() == null)
                    {
                        Debug.Log($"Adding NpcStrollerBehaviour to '{existingNPC.name}' because strollOnSpawn is true");
                        NpcStrollerBehaviour npcBehaviour = existingNPC.AddComponent<NpcStrollerBehaviour>();
                        Debug.Log($"NpcStrollerBehaviour component added. Enabled: {npcBehaviour.enabled}, IsActiveAndEnabled: {npcBehaviour.isActiveAndEnabled}");
                    }
                    else
                    {
                        Debug.Log($"NpcStrollerBehaviour already exists on '{existingNPC.name}', skipping add");
                    }
                }

                return AttachQuestNPCMarkerAndTrigger(existingNPC, currentQuest.questSO);

            case QuestStepPrepType.SpawnItem:
                QuestItemSO questItem = (QuestItemSO)prep.target;

                // Unique key for this item instance within the quest
                string itemKey = currentQuest.questSO.title + "_ITEM_" + questItem.name;

                if (!instantiatedItems.TryGetValue(itemKey, out GameObject existingItem) || existingItem == null)
                {
                    Debug.Log("Creating new quest item: " + itemKey);

                    // Create empty parent container at quest coordinates
                    existingItem = new GameObject($"QuestItem_{questItem.name}");
                    // Items are parented to this tracker, so they move and are destroyed with it.
                    existingItem.transform.SetParent(this.transform);
                    existingItem.transform.position = new Vector3(prep.x, prep.y, 0);

                    // Add sprite renderer with item image
                    SpriteRenderer itemSprite = existingItem.AddComponent<SpriteRenderer>();
                    itemSprite.sprite = questItem.image;
                    itemSprite.sortingLayerName = "Default";
                    // Fixed sorting order so the item draws above ground sprites on the Default
                    // layer.
                    itemSprite.sortingOrder = 17;

                    instantiatedItems[itemKey] = existingItem;
                }
                else
                {
                    Debug.Log("Reusing existing quest item: " + itemKey);
                }

                existingItem.SetActive(true);
                return AttachQuestItemMarkerAndTrigger(existingItem, currentQuest.questSO);
        }


        // None, and any type without a case, returns null, leaving the step with no trigger
        // object.
        return null;
    }

    private GameObject AttachQuestNPCMarkerAndTrigger(GameObject npcObject, QuestSO quest)
    {
        // Adds a new trigger each time a step is set up on this NPC; teardown only deactivates
        // earlier ones, it does not remove them.
        GameObject triggerObject = Instantiate(questTriggerPrefab);
        QuestTrigger trigger = triggerObject.GetComponent<QuestTrigger>();
        trigger.transform.SetParent(npcObject.transform, false);
        Debug.Log("!!! quest Trigger added to: " + npcObject.name);

        trigger.questSO = quest;

        NPCdynamic npcDynamicComponent = npcObject.GetComponent<NPCdynamic>();
        if (npcDynamicComponent != null)
        {
            npcDynamicComponent.ShowQuestDialogIcon();
        }
        else
        {
            AttachFallbackQuestDialogIcon(npcObject);
        }

        // Trigger quest tutorial when first quest NPC icon appears
        if (TutorialManager.Instance != null)
        {
            TutorialManager.Instance.CheckAndShowTutorial("Quest");
        }

        return npcObject;
    }

    private GameObject AttachQuestItemMarkerAndTrigger(GameObject itemObject, QuestSO quest)
    {
        GameObject itemMarker = UnityEngine.Object.Instantiate(questMarkerPrefab, itemObject.transform);
        MakeMarkerGreen(itemMarker);

        // Create quest trigger for item
        GameObject triggerObject = Instantiate(questTriggerPrefab);
        QuestTrigger questTrigger = triggerObject.GetComponent<QuestTrigger>();
        questTrigger.transform.SetParent(itemObject.transform, false);
        Debug.Log("!!! quest Trigger added to item: " + itemObject.name);

        questTrigger.questSO = quest;

        return itemObject;
    }

    private void AttachFallbackQuestDialogIcon(GameObject npcObject)
    {
        if (questDialogIconPrefab == null)
        {
            return;
        }

        // Skips if an icon already exists, so repeated setups do not stack icons.
        if (npcObject.transform.Find("QuestDialogIcon") != null)
        {
            return;
        }

        GameObject questDialogIcon = Instantiate(questDialogIconPrefab, npcObject.transform);
        questDialogIcon.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        questDialogIcon.name = "QuestDialogIcon";

        SpriteRenderer baseSprite = npcObject.GetComponent<SpriteRenderer>();
        SpriteRenderer iconRenderer = questDialogIcon.GetComponent<SpriteRenderer>();
        if (iconRenderer != null && baseSprite != null)
        {
            iconRenderer.sortingLayerName = baseSprite.sortingLayerName;
            // Drawn 100 orders above the NPC sprite so the icon always stays in front of it.
            iconRenderer.sortingOrder = baseSprite.sortingOrder + 100;
            iconRenderer.flipX = baseSprite.flipX;
        }

        Animator iconAnimator = questDialogIcon.GetComponent<Animator>();
        if (iconAnimator != null)
        {
            iconAnimator.Play("Silence");
        }
    }

    /// <summary>
    /// Change the quest marker to green if it has a SpriteRenderer or Image component.
    /// </summary>
    /// <param name="marker">Quest marker GameObject.</param>
    private void MakeMarkerGreen(GameObject marker)
    {
        if (marker == null)
        {
            return;
        }

        // Try SpriteRenderer first (for scene markers)
        SpriteRenderer spriteRenderer = marker.GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.green;
        }

        // Also try Image component (for UI markers)
        Image imageComponent = marker.GetComponentInChildren<Image>();
        if (imageComponent != null)
        {
            imageComponent.color = Color.green;
        }

        // Ensure the marker has a LocationMarker component for bobbing animation
        if (marker.GetComponent<LocationMarker>() == null)
        {
            marker.AddComponent<LocationMarker>();
            Debug.Log("[QuestTracker] Added LocationMarker component to quest marker for bobbing animation");
        }

        if (spriteRenderer == null && imageComponent == null)
        {
            Debug.LogWarning("[QuestTracker] Could not find SpriteRenderer or Image component to color quest marker green");
        }
    }

    /// <summary>
    /// Set up a custom minimap pointer object if the quest step requires one.
    /// Called after step is fully set up so trigger objects (NPCs, locations) are already instantiated.
    /// </summary>
    private void SetupCustomPointerObject(ActiveQuest? quest)
    {
        if (quest == null){return;}
        QuestStep step = quest.GetCurrentStep();
        if (step.preparation == null){return;}

        QuestStepPrep prep = step.preparation;
        if (!prep.useCustomMinimapPointer)
        {
            // No custom pointer — clear any stale pointer reference.
            quest.CurrentStepPointerObject = null;
            return;
        }

        GameObject pointerObject = null;

        // Priority 1: Look up pointer target using unified pointerTarget field (supports Location, Mine, QuestNPC, QuestItem)
        if (prep.pointerTarget != null)
        {
            switch (prep.pointerTarget)
            {
                case MineSO mineSO:
                    pointerObject = WorldProps.GetAreaMineBySO(mineSO);
                    if (pointerObject != null)
                    {
                        Debug.Log($"[Quest: {quest.questSO.title}] Custom pointer targeting MineSO: {mineSO.name} at {pointerObject.transform.position}");
                    }
                    break;
                case LocationSO locationSO:
                    pointerObject = WorldProps.GetLocationBySO(locationSO);
                    if (pointerObject != null)
                    {
                        Debug.Log($"[Quest: {quest.questSO.title}] Custom pointer targeting LocationSO: {locationSO.name} at {pointerObject.transform.position}");
                    }
                    break;
                case QuestNPCSO npcSO:
                    pointerObject = WorldProps.GetSceneNPCBySO(npcSO);
                    if (pointerObject != null)
                    {
                        Debug.Log($"[Quest: {quest.questSO.title}] Custom pointer targeting QuestNPCSO: {npcSO.name} at {pointerObject.transform.position}");
                    }
                    break;
                case QuestItemSO itemSO:
                    string itemKey = quest.questSO.title + "_ITEM_" + itemSO.name;
                    if (instantiatedItems.TryGetValue(itemKey, out GameObject itemObj) && itemObj != null)
                    {
                        pointerObject = itemObj;
                        Debug.Log($"[Quest: {quest.questSO.title}] Custom pointer targeting QuestItemSO: {itemSO.name} at {pointerObject.transform.position}");
                    }
                    break;
            }

            if (pointerObject == null)
            {
                Debug.LogWarning($"[Quest: {quest.questSO.title}] Could not find pointer target '{prep.pointerTarget.name}' in scene!");
            }
        }

        // Priority 2: Fall back to manual coordinates if no target found
        if (pointerObject == null && (prep.pointerX != 0 || prep.pointerY != 0))
        {
            string pointerKey = quest.questSO.title + "_POINTER_" + quest.currentStepIndex;

            // The container is parented to the tracker and only destroyed by currentStepTearDown,
            // so a completed or cleared quest without teardown leaves it behind.
            GameObject pointerContainer = new GameObject("QuestPointer_" + pointerKey);
            pointerContainer.transform.SetParent(transform);
            pointerContainer.transform.position = new Vector3(prep.pointerX, prep.pointerY, 0);

            quest.CurrentStepPointerObject = pointerContainer;
            Debug.Log($"[Quest: {quest.questSO.title}] Created custom pointer at manual coordinates ({prep.pointerX}, {prep.pointerY})");
            return;
        }

        // If still no pointer found, clear it. Otherwise use the found pointer object.
        if (pointerObject == null)
        {
            quest.CurrentStepPointerObject = null;
        }
        else
        {
            // Prefer the resolved custom pointer anchor if one was found.
            quest.CurrentStepPointerObject = pointerObject;
        }
    }

    /// <summary>
    /// Updates the minimap quest target when quest state changes.
    /// </summary>
    /// <param name="quest">The quest to update the minimap for.</param>
    private void UpdateMinimapTargetForQuest(ActiveQuest? quest)
    {
        if (MinimapController.Instance == null){return;}

        if (quest == null)
        {
            MinimapController.Instance.ClearQuestTarget();
            return;
        }

        // Prefer the explicit custom pointer anchor when the quest has one.
        if (quest.CurrentStepPointerObject != null)
        {
            MinimapController.Instance.SetQuestTarget(quest.CurrentStepPointerObject.transform.position);
        }
        else if (quest.CurrentStepTriggerObject != null)
        {
            MinimapController.Instance.SetQuestTarget(quest.CurrentStepTriggerObject.transform.position);
        }
        else
        {
            // When quest step requires world traversal, point minimap to passage or port
            QuestStep step = quest.GetCurrentStep();
            int requiredWorldId = step.worldId != 0 ? step.worldId : quest.questSO.worldId;
            int currentWorldId = HeroStats.Instance.GetCurrentWorldId();
            
            if (requiredWorldId != 0 && currentWorldId != requiredWorldId)
            {
                // Prioritize passages first, then fall back to ports
                GameObject passageTarget = FindPassageToWorld(requiredWorldId);
                if (passageTarget != null)
                {
                    MinimapController.Instance.SetQuestTarget(passageTarget.transform.position);
                }
                else
                {
                    // Fallback to ports if no passage exists
                    GameObject portTarget = FindPortToWorld(requiredWorldId, currentWorldId);
                    if (portTarget != null)
                    {
                        MinimapController.Instance.SetQuestTarget(portTarget.transform.position);
                    }
                    else
                    {
                        // No garbage pointer as fallback
                        MinimapController.Instance.ClearQuestTarget();
                    }
                }
            }
            else
            {
                MinimapController.Instance.ClearQuestTarget();
            }
        }
    }

    /// <summary>
    /// Finds the passage scene object that leads to the target world.
    /// </summary>
    /// <param name="targetWorldId">World ID to find passage to (0=Selestria, 10=Twilight Isle).</param>
    /// <returns>The passage scene object or null if not found.</returns>
    private GameObject FindPassageToWorld(int targetWorldId)
    {
        GameObject locationsWrapper = GameObject.FindWithTag("LocationsWrapper");
        if (locationsWrapper == null) return null;

        // Search for passage objects in scene
        foreach (Transform child in locationsWrapper.transform)
        {
            Location location = child.GetComponent<Location>();
            if (location == null) continue;

            // Only direct children of LocationsWrapper are searched; nested passages are not
            // found. The first match wins.
            PassageSO passageSO = location.locationSO as PassageSO;
            if (passageSO != null && passageSO.leadsToWorld == targetWorldId)
            {
                return child.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the port scene object that leads to the target world from the current world.
    /// </summary>
    /// <param name="targetWorldId">World ID to find port to (0=Selestria, 10=Twilight Isle).</param>
    /// <param name="currentWorldId">Current world ID.</param>
    /// <returns>The source port scene object (at current location) or null if not found.</returns>
    private GameObject FindPortToWorld(int targetWorldId, int currentWorldId)
    {
        // Load port connections and find one that leads to target world
        // The connection's destination port should be in target world
        // We want to return the starting/source port (the one in current world to walk to)
        PortConnectionSO[] connections = Resources.LoadAll<PortConnectionSO>("ScriptableObjects/Locations/Port Connections");
        PortSO sourcePortSO = null;

        foreach (PortConnectionSO connection in connections)
        {
            PortSO destPort = connection.GetDestinationPort();
            PortSO startPort = connection.GetStartingPort();
            
            if (destPort == null || startPort == null) continue;
            
            // Get world IDs
            ushort destWorldId = (ushort)destPort.GetWorldName();
            ushort startWorldId = (ushort)startPort.GetWorldName();
            
            // Find connection where destination is in target world and starting port is in current world
            if (destWorldId == targetWorldId && startWorldId == currentWorldId)
            {
                sourcePortSO = startPort;
                break;
            }
        }

        // A null here sends callers to clear the minimap target.
        if (sourcePortSO == null)
        {
            return null;
        }

        // Find the scene object at the source (starting) port location
        return WorldProps.GetLocationBySO(sourcePortSO);
    }

    #region Backend API Integration

    /// <summary>
    /// Save quest progress to the Laravel backend when quest steps advance.
    /// Makes a POST call to /quest/acceptQuest when advancing from 0 to 1,
    /// /quest/completeQuest when completing, or /quest/advanceQuestStep for other transitions.
    /// </summary>
    /// <param name="questSO">Quest scriptable object.</param>
    /// <param name="previousStep">The current step being transitioned from.</param>
    /// <param name="newStep">The new step being transitioned to.</param>
    /// <param name="onSuccess">Called after the API call succeeds (200 OK).</param>
    private void SaveQuestProgressToAPI(QuestSO questSO, int previousStep, int newStep, System.Action onSuccess = null)
    {
        Debug.Log($"Saving quest progress to API: {questSO.questID}, from step {previousStep} to step {newStep}");

        // Determine which endpoint to use based on transition
        string endpoint;
        Dictionary<string, string> apiParams;

        // The endpoint is chosen purely from the step numbers: 0→1 accepts, -1 completes, anything
        // else (including N→N used by Bring steps) advances.
        if (previousStep == 0 && newStep == 1)
        {
            // This is an accept quest call (step 0 -> 1)
            endpoint = "/quest/acceptQuest";
            apiParams = new Dictionary<string, string>
            {
                { "unity_quest_id", questSO.questID }
            };
        }
        else if (newStep == -1)
        {
            // This is a quest completion call (step final -> -1)
            // previousStep is the step the player just finished
            endpoint = "/quest/completeQuest";
            apiParams = new Dictionary<string, string>
            {
                { "unity_quest_id", questSO.questID },
                { "final_step", previousStep.ToString() }
            };
        }
        else
        {
            // This is a step advancement call (step N -> N+1)
            endpoint = "/quest/advanceQuestStep";
            apiParams = new Dictionary<string, string>
            {
                { "unity_quest_id", questSO.questID },
                { "current_step", previousStep.ToString() },
                { "next_step", newStep.ToString() }
            };
        }

        // Add objective_progress to any non-completion quest update
        if (newStep != -1)
        {
            // Non-completion updates always send an empty progress list; step changes reset
            // objective progress on the backend side.
            apiParams["objective_progress"] = "[]";
        }

        // Schedule API call
        IPromise request = RestClient.Post(new RequestHelper
        {
            Uri = Globals.apiBasePath + endpoint,
            Params = apiParams,
            EnableDebug = true
        }).Then(response =>
        {
            Debug.Log("[QuestTracker] Quest progress saved successfully");
            Debug.Log($"[QuestTracker] Response text: {response?.Text ?? "null"}");
            
            // Grant item rewards if this is the final step
            if (newStep == -1 && response?.Text != null)
            {
                // Parse errors only log a warning; onSuccess still runs afterwards, so the quest
                // advances even if items were not applied.
                try
                {
                    QuestCompletionResponse completionResponse = JsonConvert.DeserializeObject<QuestCompletionResponse>(response.Text);
                    if (completionResponse?.rewardItems != null && completionResponse.rewardItems.Length > 0)
                    {
                        foreach (var item in completionResponse.rewardItems)
                        {
                            HeroInventory.Instance.amendHeroInventoryByItemId(item.item_id, item.quantity);
                            Debug.Log($"Added {item.quantity}x item {item.item_id} to inventory");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"Failed to parse reward items: {ex.Message}");
                }
            }
            // Handle step advance with item consumption and rewards
            else if (newStep != -1 && response?.Text != null)
            {
                Debug.Log($"[QuestTracker] Parsing step advance response for step {newStep}...");
                try
                {
                    QuestStepAdvanceResponse advanceResponse = JsonConvert.DeserializeObject<QuestStepAdvanceResponse>(response.Text);
                    Debug.Log($"[QuestTracker] Response parsed. Success: {advanceResponse?.success}, Message: {advanceResponse?.message}");
                    
                    // Remove consumed items from inventory
                    if (advanceResponse?.consumedItems != null && advanceResponse.consumedItems.Length > 0)
                    {
                        foreach (var consumed in advanceResponse.consumedItems)
                        {
                            // Negative quantity removes items from inventory
                            HeroInventory.Instance.amendHeroInventoryByItemId(consumed.item_id, -consumed.quantity);
                            Debug.Log($"Removed {consumed.quantity}x item {consumed.item_id} from inventory for quest");
                        }
                    }
                    
                    // Log step rewards (granted atomically by backend)
                    Debug.Log($"[QuestTracker] Checking for step reward items. stepRewardItems is null: {advanceResponse?.stepRewardItems == null}, Length: {advanceResponse?.stepRewardItems?.Length ?? 0}");
                    if (advanceResponse?.stepRewardItems != null && advanceResponse.stepRewardItems.Length > 0)
                    {
                        Debug.Log($"[QuestTracker] ✓ Backend returned {advanceResponse.stepRewardItems.Length} step reward items");

                        // Backend granted these items atomically in /quest/advanceQuestStep — reload from
                        // server rather than re-issuing from the client.
                        Debug.Log($"[QuestTracker] Step rewards were granted by backend. Reloading inventory to reflect server state...");
                        // Step reward items are reloaded from the server instead of added locally,
                        // so they are not counted twice.
                        HeroInventory.Instance.ReLoadHeroInventory();
                        
                        foreach (var reward in advanceResponse.stepRewardItems)
                        {
                            Debug.Log($"[QuestTracker] ✓ Granted {reward.quantity}x '{reward.item_id}' as step reward (via backend)");
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"[QuestTracker] ⚠ No step reward items returned from backend. Check Laravel logs to see if rewards were granted server-side.");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"Failed to parse step response: {ex.Message}");
                }
            }
            
            // Invoke completion callback
            onSuccess?.Invoke();
        });

        request.Catch(error =>
        {
            Debug.LogError($"Error saving quest progress to API: {error.Message}");
            Debug.LogError($"Stack trace: {error.StackTrace}");
            UIManager.Instance.ShowWarningBubble("Couldn't save quest progress.\nPlease try again.");
            PutBackQuestItemNotPickedUp();
        });
    }

    /// <summary>
    /// Save objective progress to the Laravel backend for active quests.
    /// Called when objective progress changes within the current step.
    /// </summary>
    private void SaveObjectiveProgressToAPI()
    {
        // For each active quest, save its current objective progress
        foreach (var quest in activeQuests)
        {
            // Offered quests at step 0 have no progress to save.
            if (quest.currentStepIndex == 0)
                continue;

            // One POST per active quest with progress, not only for the quest that changed.
            string progressJSON = quest.GetCurrentStepProgressJSON();

            // Schedule API call
            Dictionary<string, string> apiParams = new Dictionary<string, string>
            {
                { "unity_quest_id", quest.questSO.questID },
                { "current_step", quest.currentStepIndex.ToString() },
                { "objective_progress", progressJSON }
            };

            IPromise request = RestClient.Post(new RequestHelper
            {
                Uri = Globals.apiBasePath + "/quest/updateObjectiveProgress",
                Params = apiParams,
                EnableDebug = true
            }).Then(response =>
            {
                Debug.Log("Objective progress saved for quest " + quest.questSO.title + ": " + progressJSON);
            });

            request.Catch(error =>
            {
                Debug.LogWarning($"Error saving objective progress: {error.Message}");
            });
        }
    }

    #endregion

    #region Objective Tracking

    /// <summary>
    /// Check if an item is tracked by any active gather objective.
    /// </summary>
    public bool IsItemBeingTrackedForGather(BaseScriptableObject item)
    {
        return _activeGatherItems.Contains(item);
    }

    /// <summary>
    /// Rebuild the runtime cache of objectives that should be updated on gather/kill events.
    /// Called when quests are added, progressed, or completed.
    /// </summary>
    private void RebuildObjectivesCache()
    {
        _activeGatherItems.Clear();
        _activeKillTargets.Clear();

        foreach (var activeQuest in activeQuests)
        {
            var currentStep = activeQuest.GetCurrentStep();
            if (currentStep.objectives != null)
            {
                foreach (QuestObjective objective in currentStep.objectives)
                {
                    if (objective.objectiveType == ObjectiveType.Gather && objective.what != null)
                    {
                        _activeGatherItems.Add(objective.what);
                    }
                    else if (objective.objectiveType == ObjectiveType.Kill && objective.what != null)
                    {
                        _activeKillTargets.Add(objective.what);
                        Debug.Log($"[QuestTracker] Tracking kill objective for: {objective.what.name}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Report objective completion (gather or kill).
    /// Called by HeroInventory when an item is added or by NPCCtrl when an NPC is killed to check if quest objectives match.
    /// </summary>
    /// <param name="target">The item or NPC that was gathered or killed.</param>
    /// <param name="amount">How many items gathered or NPCs killed (should be 1 in most cases).</param>
    public void ReportObjectiveProgress(BaseScriptableObject target, int amount = 1)
    {
        // Quick check: is this target being tracked by any active quest?
        // Check both gather and kill targets
        if (!_activeGatherItems.Contains(target) && !_activeKillTargets.Contains(target))
        {
            return;
        }

        bool anyObjectiveUpdated = false;
        var completedGatherQuests = new System.Collections.Generic.List<QuestSO>();

        // Update progress for all active quests that have matching gather or kill objectives
        foreach (var activeQuest in activeQuests)
        {
            var currentStep = activeQuest.GetCurrentStep();
            if (currentStep.objectives != null)
            {
                foreach (QuestObjective objective in currentStep.objectives)
                {
                    if ((objective.objectiveType == ObjectiveType.Gather || objective.objectiveType == ObjectiveType.Kill) && 
                        objective.what == target)
                    {
                        Debug.Log($"[QuestTracker] Reporting progress for {objective.objectiveType}: {target.name}, amount: {amount}");
                        bool objectiveCompleted = activeQuest.ReportProgress(target, amount);
                        anyObjectiveUpdated = true;

                        // Either way the quest's loop stops after the first matching objective, so
                        // one report counts toward at most one objective per quest.
                        if (!objectiveCompleted)
                        {
                            // Objective exists but still needs more of this item before the step advances
                            break;
                        }

                        completedGatherQuests.Add(activeQuest.questSO);
                        break; // One advance is sufficient
                    }
                }
            }
        }

        // Runs even when the tracked quest did not change, which just redraws the same text.
        if (anyObjectiveUpdated)
        {
            // Notify UI of objective progress
            OnObjectiveProgressUpdated?.Invoke();
            
            // Update tracker to show new progress
            updateCurrentQuestTracker(currentQuest);
        }

        // Show gathered quest popups after all progress is resolved
        foreach (var completedQuest in completedGatherQuests)
        {
            Debug.Log($"[QuestTracker] Gather objectives completed for '{completedQuest.title}' - showing next step popup");
            ActiveQuest activeCompletedQuest = GetActiveQuest(completedQuest);
            if (activeCompletedQuest != null)
            {
                var currentStep = activeCompletedQuest.GetCurrentStep();
                ShowGatherCompletedPopup(completedQuest, currentStep, activeCompletedQuest.currentStepIndex);
            }
        }

        // Save progress to API if anything was updated
        if (anyObjectiveUpdated && completedGatherQuests.Count == 0)
        {
            SaveObjectiveProgressToAPI();
        }
    }

    /// <summary>
    /// Check if a quest with the given QuestSO is in the active quests list.
    /// </summary>
    public bool IsQuestActive(QuestSO questSO)
    {
        return activeQuests.Exists(q => q.questSO.questID == questSO.questID);
    }

    #endregion
}
