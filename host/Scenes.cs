using System;
using StandIn;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Registers a builder for every scene the game loads: the welcome screen, one per world in the
    /// data, and "Shared", which loads over each world.
    /// </summary>
    public static class Scenes
    {
        public const string Welcome = "WelcomeScreen";
        public const string Shared = "Shared";

        public static void Register()
        {
            Inspector.Clear();
            Register(Welcome, WelcomeScene.Build);
            Register(Shared, SharedScene.Build);
            foreach (WorldConfigSO world in Resources.LoadAll<WorldConfigSO>("ScriptableObjects/Worlds"))
            {
                WorldConfigSO config = world;
                Register(config.sceneName, () => WorldScene.Build(config));
            }
        }

        /// <summary>The scene's objects get the player's Inspector values before they wake.</summary>
        private static void Register(string name, Action build)
        {
            Engine.RegisterScene(name, () =>
            {
                build();
                Inspector.Apply();
            });
        }
    }
}
