/*
 * One quest step with its objective text, world, preparation, objectives and an optional reward of
 * its own.
 */
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class QuestStep
{
    [TextArea(2, 5)] public string objective;
    public int worldId;
    public QuestStepPrep preparation;
    public QuestObjective[] objectives;
    
    [Header("Step Reward (Optional)")]
    public QuestReward reward;
}
