/*
 * Quest-only item with a name and a sprite. It derives straight from ScriptableObject, so it
 * carries no guid.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/QuestItem")]
public class QuestItemSO: ScriptableObject
{
    public string name;
    public Sprite image;
}
