/*
 * Tracks progress through a QuestSO: the index of the current step and, for every step, one
 * ObjectiveProgress per objective, in the same order as the quest's steps and objectives. Progress
 * is reported against the current step only and is capped at each objective's required amount. It
 * can be saved and restored as a JSON list of amounts. Completion means being on the last step
 * with all of its objectives met.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class ActiveQuest
{
    public QuestSO questSO;          // Reference to the base quest
    public int currentStepIndex;         // Current step index
    public GameObject CurrentStepTriggerObject;
    public GameObject CurrentStepPointerObject;

    /* objective progress for each objective and each step */
    public List<ObjectiveProgress[]> stepProgress; // Progress for each step's objectives

    public ActiveQuest(QuestSO questSO, int currentStep)
    {
        this.questSO = questSO;
        currentStepIndex = currentStep;

        // stepProgress[s][i] pairs with questSO.steps[s].objectives[i], and the lookups below
        // index both by the same positions.
        stepProgress = new List<ObjectiveProgress[]>();
        foreach (var step in questSO.steps)
        {
            var progressArray = new ObjectiveProgress[step.objectives.Length];
            for (int i = 0; i < progressArray.Length; i++)
            {
                progressArray[i] = new ObjectiveProgress();
            }
            stepProgress.Add(progressArray);
        }
    }

    public void SetCurrentStepTriggerObject(GameObject triggerObject)
    {
        CurrentStepTriggerObject = triggerObject;
    }

    public QuestStep GetCurrentStep()
    {
        return questSO.steps[currentStepIndex];
    }

    public ObjectiveProgress[] GetCurrentStepProgress()
    {
        return stepProgress[currentStepIndex];
    }

    public bool IsCompleted()
    {
        // Being on the last step is not enough, because its objectives must also be met. A step
        // with no objectives counts as met.
        return currentStepIndex >= (questSO.steps.Length - 1) && GetCurrentStepProgressComplete();
    }

    public bool GetCurrentStepProgressComplete()
    {
        QuestObjective[] objectives = questSO.steps[currentStepIndex].objectives;
        ObjectiveProgress[] currentObjectiveProgress = stepProgress[currentStepIndex];
        for (int i = 0; i < objectives.Length; i++)
        {
            if (currentObjectiveProgress[i].currentAmount < objectives[i].requiredAmount)
            {
                return false;
            }
        }
        return true;
    }
    
    public bool ReportProgress(BaseScriptableObject target, int amount)
    {
        QuestStep currentStep = questSO.steps[currentStepIndex];
        ObjectiveProgress[] currentStepProgress = stepProgress[currentStepIndex];
        var beforeStepProgressComplete = GetCurrentStepProgressComplete();
        for (int i = 0; i < currentStep.objectives.Length; i++)
        {
            // Every objective whose target matches gets the amount, so two objectives for the same
            // target both advance.
            if (currentStep.objectives[i].what == target)
            {
                currentStepProgress[i].currentAmount += amount;
                // Only the upper end is capped. With required 5 and current 3, an amount of 4
                // gives 7, which is stored as 5. A negative amount lowers the count.
                if (currentStepProgress[i].currentAmount > currentStep.objectives[i].requiredAmount)
                {
                    currentStepProgress[i].currentAmount = currentStep.objectives[i].requiredAmount;
                }
            }
        }
        var afterStepProgressComplete = GetCurrentStepProgressComplete();


        // Returns true only on the report that moves the step from incomplete to complete. A step
        // that was already complete, including one with no objectives, returns false.
        return (!beforeStepProgressComplete && afterStepProgressComplete);
    }

    // returns json in data that is list of ints (currentamount only, matching objective order).
    public string GetCurrentStepProgressJSON()
    {
        // Only the current step is saved, as plain amounts in objective order, for example
        // [2,0,5].
        ObjectiveProgress[] currentStepProgress = stepProgress[currentStepIndex];
        var progressAmounts = new List<int>();
        foreach (var progress in currentStepProgress)
        {
            progressAmounts.Add(progress.currentAmount);
        }
        return JsonConvert.SerializeObject(progressAmounts);
    }

    public void LoadCurrentStepProgress(string progressJSON)
    {
        if (string.IsNullOrEmpty(progressJSON))
            return;
        
        try
        {
            var progressAmounts = JsonConvert.DeserializeObject<List<int>>(progressJSON);
            if (progressAmounts == null)
                return;
            
            ObjectiveProgress[] currentStepProgress = stepProgress[currentStepIndex];
            // Extra values are ignored, and objectives with no value keep their amounts. Loaded
            // values are not capped, and malformed JSON is logged rather than thrown.
            for (int i = 0; i < Mathf.Min(progressAmounts.Count, currentStepProgress.Length); i++)
            {
                currentStepProgress[i].currentAmount = progressAmounts[i];
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to load objective progress from JSON: {ex.Message}");
        }
    }


}



/* Single objective progress */
[System.Serializable]
public class ObjectiveProgress
{
    public int currentAmount; // Current progress
}
