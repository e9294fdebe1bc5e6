/*
 * One objective of a quest step, with a type, a target asset, a required amount, and texts for
 * success and failure.
 */
using UnityEngine;

[System.Serializable]
public class QuestObjective
{
    public ObjectiveType objectiveType;
    public BaseScriptableObject what;
    public int requiredAmount;
    [TextArea(5, 5)] public string successText;
    [TextArea(5, 5)] public string failureText;
}
