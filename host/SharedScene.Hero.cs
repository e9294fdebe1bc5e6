using UnityEngine;

namespace Host
{
    /// <summary>
    /// The hero's art that the scene file assigns: its walking sound and the status shown above it
    /// while it lies dead (blank placeholders).
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildHeroArt(Hero hero)
        {
            Make.Set(hero, ("_walkingSound", Make.Art<AudioClip>("Walking")),
                ("_deadStatusPrefab", Make.Prefab("DeadStatus", typeof(SpriteRenderer), typeof(Animator))));
        }
    }
}
