/*
 * Mine location asset naming the occupation and tool it uses, a weighted list of ores, a
 * regeneration time in minutes and ore counts per occupation level. The list getters return the
 * stored lists themselves, so changes made through them alter the asset's data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class OreData
{
    public ItemSO ore;
    /// <summary>
    /// The inspector limits each weight to 1–100, and nothing here requires a mine's weights to add
    /// up to 100.
    /// </summary>
    [Range(1, 100)] public int probability;
}

[Serializable]
public class OccupationLevelData
{
    public int level;
    public int totalOresSpawned;
}

[CreateAssetMenu(menuName = "Locations/Mines")]
public class MineSO : LocationSO
{
    [SerializeField] private string name;
    [SerializeField] private OccupationSO occupation;
    [SerializeField] private ToolSO tool;
    [SerializeField] private List<OreData> ores = new List<OreData>();
    [SerializeField] private int regenTimeMinutes = 120; // Default 2 hours (120 minutes)
    [SerializeField] private List<OccupationLevelData> occupationLevels = new List<OccupationLevelData>();

    public string GetName() {return name;}
    public OccupationSO GetOccupation() {return occupation;}
    public ToolSO GetTool() {return tool;}
    public List<OreData> GetOres() { return ores; }
    public int GetRegenTimeMinutes() { return regenTimeMinutes; }
    public List<OccupationLevelData> GetOccupationLevels() { return occupationLevels; }
}
