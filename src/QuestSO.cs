/*
 * Quest definition asset with an ID and title, a world, minimum level, profession and stat
 * requirements, a description and type, the steps in array order and a final reward.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/Quest")]
public class QuestSO : ScriptableObject
{
    public string questID;
    public string title;
    
    [Header("World")]
    public int worldId;
    
    [Header("Requirements")]
    public int requiredLevel;
    public int requiredProfession;
    public int requiredStrength;
    public int requiredIntelligence;
    public int requiredDexterity;
    public int requiredQuickness;
    
    [Header("Quest Details")]
    [TextArea] public string description;
    public QuestType type;
    public QuestStep[] steps;
    public QuestReward reward;
}
