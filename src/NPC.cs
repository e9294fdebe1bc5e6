/*
 * An NPC placed in the scene whose visual prefab is instantiated as a child in Awake and which
 * exposes its assigned quest.
 */
using UnityEngine;

public class NPC : Character
{
    [SerializeField]
    private string name;

    [SerializeField]
    private GameObject characterVisualPrefab;

    [SerializeField]
    private QuestSO quest;

    void Awake()
    {
        characterVisual = Instantiate(characterVisualPrefab, transform);
    }

    // Get the NPC's quest
    public QuestSO GetQuest()
    {
        return quest;
    }

}
