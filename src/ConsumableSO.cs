/*
 * Item asset linking a Consumable model, a ConsumableType and a separate map sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Consumables")]
public class ConsumableSO : ItemSO
{
    public Consumable model;
    public ConsumableType type;
    public Sprite mapImage;
}
