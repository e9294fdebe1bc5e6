/*
 * Base for assets that carry a guid string. IsGUIDUnique scans every loaded BaseScriptableObject
 * and returns false as soon as another instance has the same guid.
 */
using UnityEngine;

public class ScriptableObjectIdAttribute: PropertyAttribute 
{
}
public class BaseScriptableObject: ScriptableObject
{
    [ScriptableObjectId] public string guid;

    private bool IsGUIDUnique()
    {
        foreach (BaseScriptableObject asset in Resources.FindObjectsOfTypeAll<BaseScriptableObject>())
        {
            // Skipping this instance keeps the asset from matching its own guid.
            if (asset == this) continue;
            if (asset.guid == guid) return false;
        }
        return true;
    }
}
