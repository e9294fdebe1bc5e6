/*
 * Fills the quest panel's list from one of three filter tabs. Awake caches QuestTracker.Instance
 * and the scene's InitQuests. Start wires the close button, turns matching children of
 * _filtersWrapper into QuestFilterButtons and builds the first list. While the panel is enabled,
 * every rebuild clears all rows and spawns QuestRows for the selected status. A rebuild runs on a
 * tab click, on QuestTracker's quest-list and completion events, and when InitQuests reports its
 * quests are ready.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UIQuestPanel : MonoBehaviour
{
    [SerializeField] private UIMenu _UIMenu;
    [SerializeField] private Transform _filtersWrapper;
    [SerializeField] private Transform _questsListContainer;
    [SerializeField] private QuestRow _questRowPrefab;

    private QuestFilterButton _selectedFilterButton;
    /// <summary>
    /// Starts on the In Progress tab; InitializeFilterButtons marks that button selected.
    /// </summary>
    private string _selectedStatus = "in_progress";
    private QuestTracker _questTracker;
    private InitQuests _initQuests;

    /// <summary>
    /// Keys must match the filter child object names exactly; children with other names get no
    /// button.
    /// </summary>
    private static readonly Dictionary<string, string> FilterNameToStatus = new Dictionary<string, string>
    {
        { "In Progress", "in_progress" },
        { "On Hold", "on_hold" },
        { "Completed", "completed" }
    };

    private void Awake()
    {
        _questTracker = QuestTracker.Instance;
        _initQuests = FindObjectOfType<InitQuests>();
    }

    private void Start()
    {
        // Add close button listener
        Transform closeButton = transform.Find("Top Bar/CloseButton");
        // The lookup is by child path, so if Top Bar or CloseButton is renamed the close button is
        // silently left unwired.
        closeButton?.gameObject.GetComponent<Button>().onClick.AddListener(OnCloseButtonClicked);

        InitializeFilterButtons();
        PopulateQuests();
    }

    private void OnEnable()
    {
        Debug.Log("[UIQuestPanel] OnEnable - Subscribing to events");
        QuestTracker.OnActiveQuestsUpdated += PopulateQuests;
        QuestTracker.OnQuestCompleted += OnQuestCompleted;
        InitQuests.OnQuestsInitialized += PopulateQuests;
    }

    private void OnDisable()
    {
        Debug.Log("[UIQuestPanel] OnDisable - Unsubscribing from events");
        QuestTracker.OnActiveQuestsUpdated -= PopulateQuests;
        QuestTracker.OnQuestCompleted -= OnQuestCompleted;
        InitQuests.OnQuestsInitialized -= PopulateQuests;
    }

    private void InitializeFilterButtons()
    {
        foreach (Transform child in _filtersWrapper)
        {
            if (FilterNameToStatus.TryGetValue(child.name, out string status))
            {
                // The button component is added here at runtime, once, from Start.
                QuestFilterButton filterButton = child.gameObject.AddComponent<QuestFilterButton>();
                filterButton.Initialize(status, OnFilterButtonClick);

                if (status == _selectedStatus)
                {
                    _selectedFilterButton = filterButton;
                    filterButton.SetSelected(true);
                }
            }
        }
    }

    private void OnFilterButtonClick(string status, QuestFilterButton button)
    {
        _selectedStatus = status;

        if (_selectedFilterButton != null)
        {
            // Deselecting the old button first leaves exactly one tab highlighted.
            _selectedFilterButton.SetSelected(false);
        }

        _selectedFilterButton = button;
        _selectedFilterButton.SetSelected(true);

        PopulateQuests();
    }

    private void PopulateQuests()
    {
        Debug.Log($"[UIQuestPanel] PopulateQuests called. Current tab: {_selectedStatus}");
        ClearList();

        // On Hold, and any status not listed, leaves the list empty after clearing.
        switch (_selectedStatus)
        {
            case "in_progress":
                PopulateInProgress();
                break;

            case "completed":
                PopulateCompleted();
                break;

            case "on_hold":
                break;
        }
    }

    private void PopulateInProgress()
    {
        if (_questTracker == null)
        {
            return;
        }

        foreach (ActiveQuest quest in _questTracker.activeQuests)
        {
            if (quest.currentStepIndex == 0)
            {
                continue; // skip quests still on their first step
            }
            // Each row subscribes itself to QuestTracker events in Initialize and unsubscribes
            // when ClearList destroys it.
            QuestRow row = Instantiate(_questRowPrefab, _questsListContainer);
            row.Initialize(quest);
        }
    }

    private void PopulateCompleted()
    {
        if (_initQuests == null)
        {
            Debug.LogError("[UIQuestPanel] ❌ _initQuests is NULL! Cannot populate completed quests.");
            return;
        }

        // Rows come from InitQuests' completed list, not from QuestTracker; a null QuestSO from
        // the lookup gives the row the empty reward text.
        List<QuestIDData> completedQuests = _initQuests.GetCompletedQuests();
        Debug.Log($"[UIQuestPanel] PopulateCompleted - Found {completedQuests.Count} completed quests");

        foreach (QuestIDData completedQuest in completedQuests)
        {
            Debug.Log($"[UIQuestPanel] Creating row for completed quest: {completedQuest.title}");
            QuestRow row = Instantiate(_questRowPrefab, _questsListContainer);
            QuestSO questSO = _initQuests.GetQuestById(completedQuest.unity_quest_id);
            row.InitializeCompleted(completedQuest, questSO);
        }
    }

    private void ClearList()
    {
        // Destroy is deferred to the end of the frame, so the loop over children is not disturbed
        // and the old rows linger until then beside the new ones.
        foreach (Transform child in _questsListContainer)
        {
            Destroy(child.gameObject);
        }
    }

    private void OnQuestCompleted(QuestSO questSO)
    {
        // Rebuilds whichever tab is currently selected, not only Completed.
        Debug.Log($"[UIQuestPanel] 🎉 OnQuestCompleted event received for: {(questSO != null ? questSO.title : "NULL")}");
        PopulateQuests();
    }

    private void OnCloseButtonClicked()
    {
        _UIMenu.QuestsButtonClicked();
    }
}
