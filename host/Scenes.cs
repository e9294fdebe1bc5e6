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
            Engine.RegisterScene(Welcome, WelcomeScene.Build);
            Engine.RegisterScene(Shared, SharedScene.Build);
            foreach (WorldConfigSO world in Resources.LoadAll<WorldConfigSO>("ScriptableObjects/Worlds"))
            {
                WorldConfigSO config = world;
                Engine.RegisterScene(config.sceneName, () => WorldScene.Build(config));
            }
        }
    }
}
