using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Knows the scene names: the hero's world scene and the welcome screen. Sits beside a
/// CombinedLoader, which does the actual world loading.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// The scene of the world stored in HeroStats.
    /// </summary>
    public string GetCurrentSceneName()
    {
        return WorldProps.Instance.getSceneNameByHeroWorld();
    }

    public void LoadWelcomeScreen()
    {
        SceneManager.LoadScene("WelcomeScreen", LoadSceneMode.Single);
    }

    /// <summary>
    /// Reloads the hero's world, for when HeroStats already holds a new world or position (journey
    /// arrival). The location caches of WorldProps are cleared first so they index the new scene.
    /// </summary>
    public void LoadSceneWithReinit()
    {
        WorldProps.Instance.ReinitializeCache();

        CombinedLoader loader = GetComponent<CombinedLoader>();
        loader.InitiateLoader();
        loader.LoadScenes();
    }
}
