/*
 * Inspector entries pairing an enemy with a 1–100 probability and an NPC with a 1–50 spawn count.
 */
using UnityEngine;

[System.Serializable]
public class WorldEnemyData
{
    public EnemySO enemySO;
    [Range(1, 100)]
    public int probability;
}

[System.Serializable]
public class WorldNPCSpawnData
{
    public CharacterSO npcSO;
    [Range(1, 50)]
    public int spawnCount = 1;
}
