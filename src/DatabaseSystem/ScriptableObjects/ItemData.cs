/*
 * Editor-created asset holding an item's id, display name, icon and required level, exposed as
 * read-only properties; the level defaults to 1 for new assets.
 */
using UnityEngine;

namespace DatabaseSystem.ScriptableObjects
{
    [CreateAssetMenu(menuName = "Demo/Items/Item Data")]
    public class ItemData : ScriptableObject
    {
        [SerializeField] private int id;

        [SerializeField] private string displayName;

        [SerializeField] private int levelRequired = 1;
        [SerializeField] private Sprite icon;

        public int Id => id;
        public string DisplayName => displayName;
        public int LevelRequired => levelRequired;
        public Sprite Icon => icon;
    }
}
