/*
 * Abstract character asset whose only data is a visual prefab, returned by GetVisual.
 */
using UnityEngine;

public abstract class CharacterSO : BaseScriptableObject
{
    [SerializeField] protected GameObject _visualPrefab;

    
    public GameObject GetVisual() { return _visualPrefab; }
}
