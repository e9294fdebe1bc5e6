/*
 * Holds a QuestSO and a QuestStep, set in the scene, for other code to read.
 */
using UnityEngine;

public class QuestObject : MonoBehaviour
{
    public QuestSO questSO;
    public QuestStep questStep;

    public QuestSO GetQuestSO()
    {
        return questSO;
    }
    
    public QuestStep GetQuestStep()
    {
        return questStep;
    }
}
