/*
 * Item asset type for produce, with no data beyond what ItemSO and its base provide.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Items/Produce")]
public class ProduceSO : ItemSO
{
    
}
