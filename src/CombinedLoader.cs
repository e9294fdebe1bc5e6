/*
 * Shows a loading screen while server data is fetched, then passes the scene load to a
 * SceneLoadHelper on a new object marked DontDestroyOnLoad, so the load keeps running after this
 * object's scene unloads. InitiateLoader shows the screen and sets the bar to a quarter,
 * HideLoader undoes that when the fetch fails, and LoadScenes records the start time that elapsed
 * time is measured from.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class CombinedLoader : MonoBehaviour
{
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private Slider progressBar;
    [SerializeField] private TMP_Text loadingText;
    [SerializeField] private TMP_Text timerText;
    long initialTime;

    public void InitiateLoader()
    {
        loadingScreen.SetActive(true);
        loadingText.text = "Fetching data from the server... ";

        if (progressBar != null)
            progressBar.value = 0.25f;
    }

    /// <summary>Hides the loading screen again when the fetch before the scene loads failed.</summary>
    public void HideLoader()
    {
        loadingScreen.SetActive(false);
    }

    // JS-Call
    public void LoadScenes()
    {
        Debug.Log($"[CombinedLoader.LoadScenes] Called - HeroStats world: {HeroStats.Instance.GetCurrentWorldId()}");
        // Stored in Unix milliseconds; UpdateTimer divides the difference by 1000 to get seconds,
        // and the same value is handed to the helper.
        initialTime = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        // Create a persistent helper GameObject that won't be destroyed when scenes unload
        GameObject helperObj = new GameObject("SceneLoadHelper");
        DontDestroyOnLoad(helperObj);

        SceneLoadHelper helper = helperObj.AddComponent<SceneLoadHelper>();
        // The world scene name comes from a SceneLoader on this same GameObject; without that
        // component GetComponent returns null and this line throws.
        string worldSceneName = gameObject.GetComponent<SceneLoader>().GetCurrentSceneName();
        helper.StartLoad(worldSceneName, loadingScreen, progressBar, loadingText, timerText, initialTime);
    }

    IEnumerator LoadGameScenes()
    {
        loadingScreen.SetActive(true);

        string worldSceneName = gameObject.GetComponent<SceneLoader>().GetCurrentSceneName();
        string sharedScene = "Shared";

        loadingText.text += "\nLoading \"" + worldSceneName + "\" scene... ";

        AsyncOperation worldOperation = SceneManager.LoadSceneAsync(worldSceneName, LoadSceneMode.Single);

        while (!worldOperation.isDone)
        {
            // The world load fills the bar from 0.5 to 0.85; for example, a progress of 0.6 gives
            // 0.5 + 0.21 = 0.71.
            UpdateProgress(0.5f + (worldOperation.progress * 0.35f));
            yield return null;
        }

        loadingText.text += "\nLoading \"" + sharedScene + "\" scene... ";

        AsyncOperation sharedOperation = SceneManager.LoadSceneAsync(sharedScene, LoadSceneMode.Additive);

        while (!sharedOperation.isDone)
        {
            // The Shared scene fills the remaining 0.85 to 1.0 range, and it is loaded on top of
            // the world scene rather than replacing it.
            UpdateProgress(0.85f + (sharedOperation.progress * 0.15f));
            yield return null;
        }

        UpdateTimer();
        yield return new WaitForSeconds(0.5f);

        // Deactivate loading screen
        loadingScreen.SetActive(false);
    }

    IEnumerator SharedSceneActivation(AsyncOperation sharedOperation)
    {
        yield return new WaitForSeconds(1f); // Delay before activating

        sharedOperation.allowSceneActivation = true; // Now activate it
        loadingScreen.SetActive(false); // Hide loading screen
    }

    private void UpdateProgress(float progress)
    {
        if (progressBar != null)
            progressBar.value = Mathf.Clamp01(progress);
    }

    private void UpdateTimer()
    {
        double elapsedTime = (System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - initialTime) / 1000.0;
        // For example, 2400 ms elapsed gives 2.4, shown as "2.4s".
        timerText.text = $"{elapsedTime:F1}s";
    }
}
