/*
 * Describes what to set up before a quest step: a preparation type, a target asset, spawn
 * coordinates, whether a spawned NPC strolls, and an optional minimap pointer given by another
 * asset or by manual coordinates. IsValid checks only that the target fits the type and reports
 * why through an out string. The coordinates and pointer fields are not checked.
 */
using Object = UnityEngine.Object;
using UnityEngine;

[System.Serializable]
public class QuestStepPrep
{
    public QuestStepPrepType type;
    
    public ScriptableObject target;
    public int x;
    public int y;
    
    [Tooltip("If checked, the spawned NPC will stroll between random walkable tiles instead of standing still.")]
    public bool strollOnSpawn;
    
    [Tooltip("Check this to set a custom minimap pointer location different from the spawned object.")]
    public bool useCustomMinimapPointer;
    [Header("Custom Minimap Pointer (Optional)")]
    [Tooltip("Optional: Drag a LocationSO, QuestNPCSO, or QuestItemSO to point the minimap to that object's location.")]
    public ScriptableObject pointerTarget;
    [Tooltip("Optional: Manual coordinates (only used if pointerTarget is not set). If not (0,0), the minimap pointer will appear at this position.")]
    public int pointerX;
    [Tooltip("Optional: Manual coordinates (only used if pointerTarget is not set). If not (0,0), the minimap pointer will appear at this position.")]
    public int pointerY;

    /// <summary>
    /// Returns true with an empty message when the type needs no target or its target has the right
    /// class; otherwise it returns false with a message naming the type. Example: SpawnNPC with a
    /// QuestItemSO target fails the class check, and the message ends with "Found: QuestItemSO".
    /// </summary>
    public bool IsValid(out string errorMessage)
    {
        errorMessage = string.Empty;

        switch (type)
        {
            case QuestStepPrepType.None:
                return true;
            case QuestStepPrepType.SpawnNPC:
            // SpawnNPC and ActivateNPC follow the same rule: the target must be a QuestNPCSO.
            case QuestStepPrepType.ActivateNPC:
                if (target == null)
                {
                    errorMessage = $"Preparation type is {type} but no target NPC is assigned!";
                    return false;
                }

                if (target is not QuestNPCSO)
                {
                    errorMessage = $"Preparation type is {type} but target is not a QuestNPCSO! Found: {target.GetType().Name}";
                    return false;
                }

                return true;
            case QuestStepPrepType.ActivateLocation:
                if (target == null)
                {
                    errorMessage = $"Preparation type is {type} but no target location is assigned!";
                    return false;
                }

                // Any LocationSO subclass passes here, which includes MineSO, PassageSO and the
                // port assets.
                if (target is not LocationSO)
                {
                    errorMessage = $"Preparation type is {type} but target is not a LocationSO or MineSO! Found: {target.GetType().Name}";
                    return false;
                }

                return true;
            case QuestStepPrepType.SpawnItem:
                if (target == null)
                {
                    errorMessage = $"Preparation type is {type} but no target item is assigned!";
                    return false;
                }

                if (target is not QuestItemSO)
                {
                    errorMessage = $"Preparation type is {type} but target is not a QuestItemSO! Found: {target.GetType().Name}";
                    return false;
                }

                return true;
            // Any other QuestStepPrepType value, including any without a case above, fails with a
            // message.
            default:
                errorMessage = $"Unknown QuestStepPrepType: {type}";
                return false;
        }
    }
}
