/*
 * An asset describing one world: its ID, scene name and property flags, minimap camera settings,
 * and the enemies and casual NPCs that can appear there, each with a probability.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldEnemyConfigData
{
    public EnemySO enemySO;
    [Range(1, 100)]
    public int probability;
}

[System.Serializable]
public class WorldCasualNPCData
{
    public CharacterSO characterSO;
    [Range(1, 100)]
    public int probability;
}

[CreateAssetMenu(fileName = "World_NewWorld", menuName = "World/World Config")]
public class WorldConfigSO : BaseScriptableObject
{
    [Header("Basic Information")]
    [Tooltip("Unique numeric ID for this world (must match database ID)")]
    public ushort worldId;

    [Tooltip("Human-readable name for this world")]
    public string worldName;

    [Tooltip("Unity scene name (must match exactly!)")]
    public string sceneName;

    [Header("World Properties")]
    [Tooltip("Is this a mining location? (affects gameplay mechanics)")]
    public bool isMiningLocation = false;

    [Tooltip("Is this an underground world? (affects lighting, etc.)")]
    public bool isUnderground = false;

    [Tooltip("Is this an interior location? (blocks weather/day-night cycle but without underground darkness)")]
    public bool isInterior = false;

    [Tooltip("Should the minimap be disabled in this world?")]
    public bool isMinimapDisabled = false;

    [Header("Minimap Configuration")]
    [Tooltip("Minimap camera settings (X: centerX, Y: centerY, Z: orthographic size)")]
    public Vector3 minimapCameraSettings = new Vector3(100f, 100f, 100f);

    [Header("Characters & Enemies")]
    [Tooltip("List of enemies that can spawn in this world with their spawn probabilities")]
    public List<WorldEnemyConfigData> worldEnemies = new List<WorldEnemyConfigData>();

    [Tooltip("List of casual NPCs and animals that can appear in this world with their spawn probabilities")]
    public List<WorldCasualNPCData> casualNPCs = new List<WorldCasualNPCData>();
}
