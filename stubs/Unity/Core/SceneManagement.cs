// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders registered with
// StandIn.Engine.RegisterScene.
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>Raised after a loaded scene's objects got Awake and OnEnable.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => Engine.s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(Engine.s_ActiveScene ?? "");

        /// <summary>Builds the scene now (Single first destroys every object not kept by DontDestroyOnLoad).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Engine.LoadSceneNow(sceneName, mode);

        /// <summary>Builds the scene at the end of the frame; null (with an error) for an unknown scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Engine.QueueSceneLoad(sceneName, mode);

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void ClearSceneLoaded() => sceneLoaded = null;
    }
}
