/*
 * Drives one row of the quest list in one of two modes. Initialize binds a live ActiveQuest: it
 * shows a step and objective line and a pair of track buttons, and subscribes to QuestTracker's
 * static events so the row refreshes when tracking or progress changes. InitializeCompleted
 * instead shows a reward summary and the completed icon, with no tracker link. OnDestroy drops the
 * static subscriptions and button listeners so a destroyed row is no longer called.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class QuestRow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private TextMeshProUGUI _progressText;

    [UnityEngine.Tooltip("Button (with Image) visible when this quest is NOT being tracked.")]
    [SerializeField] private Button _trackButtonUnchecked;

    [UnityEngine.Tooltip("Button (with Image) visible when this quest IS being tracked.")]
    [SerializeField] private Button _trackButtonChecked;

    [UnityEngine.Tooltip("Image displayed instead of track buttons when the quest is completed.")]
    [SerializeField] private Image _completedIcon;

    // Stored for faster communication between child gameobject and QuestTracker
    private ActiveQuest _activeQuest;

    private void Awake()
    {
        // Starts hidden; only InitializeCompleted turns it on.
        if (_completedIcon != null)
        {
            _completedIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Call once per row: each call adds another pair of button listeners and another event
    /// subscription, and the handlers rely on _activeQuest being set here.
    /// </summary>
    public void Initialize(ActiveQuest quest)
    {
        _activeQuest = quest;
        _titleText.text = quest.questSO.title;

        if (_progressText != null)
        {
            _progressText.text = BuildProgressString(quest);
        }

        SetCompletedIconVisible(false);
        // Both buttons are made visible first; SetChecked below then hides whichever one does not
        // match the current tracked state.
        SetTrackButtonsVisible(true);

        // Initialize state: highlighted button is the one whose action would be performed
        bool isTracked = QuestTracker.Instance.IsCurrentQuest(quest.questSO);
        SetChecked(isTracked);

        _trackButtonUnchecked.onClick.AddListener(OnUncheckedClicked);
        _trackButtonChecked.onClick.AddListener(OnCheckedClicked);

        // These events are static, so the row stays subscribed until OnDestroy, even while hidden.
        QuestTracker.OnTrackedQuestChanged += OnTrackedQuestChanged;
        QuestTracker.OnObjectiveProgressUpdated += OnObjectiveProgressUpdated;
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added has no effect, so rows built with
        // InitializeCompleted also pass through here.
        QuestTracker.OnTrackedQuestChanged -= OnTrackedQuestChanged;
        QuestTracker.OnObjectiveProgressUpdated -= OnObjectiveProgressUpdated;

        if (_trackButtonUnchecked != null)
        {
            _trackButtonUnchecked.onClick.RemoveListener(OnUncheckedClicked);
        }
        if (_trackButtonChecked != null)
        {
            _trackButtonChecked.onClick.RemoveListener(OnCheckedClicked);
        }
    }

    private void OnTrackedQuestChanged()
    {
        // Rows set up with InitializeCompleted have no active quest and ignore tracking changes.
        if (_activeQuest == null)
        {
            return;
        }

        // When a new track is set, update buttons to match the tracked state.
        bool isTracked = QuestTracker.Instance.IsCurrentQuest(_activeQuest.questSO);
        SetChecked(isTracked);
    }

    private void OnObjectiveProgressUpdated()
    {
        if (_activeQuest == null || _progressText == null)
        {
            return;
        }
        // Rebuilds the whole line from the current step, so a step change shows up here too.
        _progressText.text = BuildProgressString(_activeQuest);
    }

    /// <summary>
    /// Sets no _activeQuest and subscribes to nothing, so the row never updates. A null questSO
    /// shows the empty reward placeholder.
    /// </summary>
    public void InitializeCompleted(QuestIDData data, QuestSO questSO)
    {
        _titleText.text = data.title;

        if (_progressText != null)
        {
            _progressText.gameObject.SetActive(true);
            _progressText.text = questSO != null
                ? BuildRewardString(questSO.reward)
                : "Reward: —";
        }

        SetTrackButtonsVisible(false);
        SetCompletedIconVisible(true);
    }

    /// <summary>
    /// Joins only the non-zero parts, in XP, Gold, item order. Example: experience 50, gold 0 and
    /// an item named Sword give "Reward: 50 XP - Sword"; a null reward or one with nothing set
    /// gives "Reward: —".
    /// </summary>
    private static string BuildRewardString(QuestReward reward)
    {
        if (reward == null)
        {
            return "Reward: —";
        }

        List<string> parts = new List<string>();

        if (reward.experience > 0)
        {
            parts.Add($"{reward.experience} XP");
        }

        if (reward.gold > 0)
        {
            parts.Add($"{reward.gold} Gold");
        }

        if (reward.item != null)
        {
            parts.Add(reward.item.name);
        }

        return parts.Count > 0 ? $"Reward: {string.Join(" - ", parts)}" : "Reward: —";
    }

    /// <summary>
    /// Swaps the buttons locally at once, before the tracker itself is told.
    /// </summary>
    private void OnUncheckedClicked()
    {
        // The unchecked button is clicked - sets quest as tracked
        // Buttons will refresh when OnTrackedQuestChanged fires
        SetChecked(true);
        QuestTracker.Instance.SetCurrentQuest(_activeQuest.questSO);
    }

    private void OnCheckedClicked()
    {
        // The checked button is clicked - un-sets quest tracking
        // Buttons will refresh when OnTrackedQuestChanged fires
        SetChecked(false);
        QuestTracker.Instance.ClearCurrentQuest();
    }

    private void SetChecked(bool tracked)
    {
        _trackButtonUnchecked.gameObject.SetActive(!tracked);
        _trackButtonChecked.gameObject.SetActive(tracked);
    }

    private void SetTrackButtonsVisible(bool visible)
    {
        if (_trackButtonUnchecked != null)
        {
            _trackButtonUnchecked.gameObject.SetActive(visible);
        }
        if (_trackButtonChecked != null)
        {
            _trackButtonChecked.gameObject.SetActive(visible);
        }
    }

    private void SetCompletedIconVisible(bool visible)
    {
        if (_completedIcon != null)
        {
            _completedIcon.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// The step shown is the raw currentStepIndex and the total is steps.Length - 1. Example: a
    /// quest with 4 steps at index 2 reads "Step 2/3". Only the first objective and its first
    /// progress entry are used; missing progress counts as 0.
    /// </summary>
    private static string BuildProgressString(ActiveQuest quest)
    {
        int stepUI = quest.currentStepIndex;
        int stepTotalUI = quest.questSO.steps.Length - 1;
        QuestStep step = quest.GetCurrentStep();
        ObjectiveProgress[] progress = quest.GetCurrentStepProgress();
        string objectiveLine = "";
        if (step.objectives != null && step.objectives.Length > 0)
        {
            QuestObjective objective = step.objectives[0];
            int   current  = progress != null && progress.Length > 0 ? progress[0].currentAmount : 0;
            string verb    = GetObjectiveVerb(objective.objectiveType);
            string target  = objective.what != null ? objective.what.name : "";
            // Explore objectives show the step's own text instead of a verb and target.
            if (objective.objectiveType == ObjectiveType.Explore)
            {
                objectiveLine = step.objective;
            }
            else if (objective.requiredAmount > 1)
            {
                // Example: Kill, required 5, target Wolf, current 2 gives "Kill 5 Wolf (2/5)".
                objectiveLine = $"{verb} {objective.requiredAmount} {target} ({current}/{objective.requiredAmount})";
            }
            else
            {
                // A required amount of 1 or less drops the count, e.g. "Visit Harbor".
                objectiveLine = $"{verb} {target}";
            }
        }
        else if (!string.IsNullOrEmpty(step.objective))
        {
            objectiveLine = step.objective;
        }
        // With no objective text at all, only "Step 2/3" is shown.
        return string.IsNullOrEmpty(objectiveLine)
            ? $"Step {stepUI}/{stepTotalUI}"
            : $"Step {stepUI}/{stepTotalUI} - {objectiveLine}";
    }

    /// <summary>
    /// Unlisted types map to an empty verb, so the line then starts with the amount or target.
    /// </summary>
    private static string GetObjectiveVerb(ObjectiveType type)
    {
        return type switch
        {
            ObjectiveType.Bring   => "Deliver",
            ObjectiveType.Gather  => "Gather",
            ObjectiveType.Kill    => "Kill",
            ObjectiveType.Visit  => "Visit",
            ObjectiveType.Explore => "Explore",
            _                     => ""
        };
    }
}
