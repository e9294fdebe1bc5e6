/*
 * Carries the quest title, rewards text and sprite to QuestCompletePopup through the popup queue.
 */
using UnityEngine;

public class QuestRewardData
{
    public string questTitle;

    public string rewardsText;

    public Sprite rewardSprite;
}
