/*
 * Item asset pairing an Armour model with a serialized ArmourType that GetItemType returns.
 */
using UnityEngine;
using Sonity;

[CreateAssetMenu(menuName = "Items/Armour")]
public class ArmourSO : ItemSO
{
    public Armour model;
    [SerializeField] private ArmourType type;
    
    public ArmourType GetItemType() { return type; }
}
