using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The hero's art that the scene file assigns: its walking and error sounds, and the status shown
    /// above it while it lies dead (blank placeholders).
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildHeroArt(Hero hero)
        {
            Make.Set(hero, ("_walkingSound", Art<AudioClip>("Walking")), ("_errorSound", Art<AudioClip>("Error")),
                ("_deadStatusPrefab", Make.Prefab("DeadStatus", typeof(SpriteRenderer), typeof(Animator))));
        }

        /// <summary>A blank art asset with its name.</summary>
        private static T Art<T>(string name) where T : UnityEngine.Object
        {
            T art = (T)Activator.CreateInstance(typeof(T), true);
            art.name = name;
            return art;
        }
    }
}
