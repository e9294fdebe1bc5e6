/*
 * Attaches a quest NPC data asset to a scene object, assignable in the Inspector.
 */
using UnityEngine;

public class WorldNPC : MonoBehaviour
{
    public QuestNPCSO questNpcSO;
}
