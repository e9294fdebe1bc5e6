/*
 * Reward for a quest or step: experience, gold, and an optional item whose quantity defaults to 1.
 */
using UnityEngine;

[System.Serializable]
public class QuestReward
{
    public int experience;
    public int gold;
    
    [Tooltip("Assign an actual Item SO (ToolSO, ConsumableSO, etc.) - NOT QuestItemSO. The item's GUID will be used for backend reward.")]
    public ItemSO item;
    
    [Tooltip("Quantity of items to reward (defaults to 1 if item is set)")]
    public int itemQuantity = 1;
}
