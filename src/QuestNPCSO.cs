/*
 * Quest NPC definition that names the NPC, supplies its body as either a CharacterSO or a prefab,
 * and sets a facing string for when it spawns.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/QuestNPC")]
public class QuestNPCSO : ScriptableObject
{
    public string name;
    
    [Header("NPC Prefab (use CharacterSO OR GameObject)")]
    [Tooltip("Preferred: Assign a CharacterSO (e.g., MinerSO, BorikSO) - will use NPCdynamic prefab with this visual")]
    public CharacterSO characterSO;
    
    [Tooltip("Fallback: Assign a GameObject prefab if no CharacterSO - must have Character component or will be replaced")]
    public GameObject npc;

    [Tooltip("Facing direction when spawned: left, right, or random")]
    public string facing = "random"; // "left", "right", or "random"
}
