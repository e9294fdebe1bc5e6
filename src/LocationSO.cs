/*
 * Base location asset with a title and a multi-line description, each returned as stored by its
 * getter.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Locations/_Generic")]
public class LocationSO : BaseScriptableObject
{
    [SerializeField] protected string _title;
    [TextArea(3, 10)] [SerializeField] protected string _description;
    
    public string GetTitle() { return _title; }
    public string GetDescription() { return _description; }
}
