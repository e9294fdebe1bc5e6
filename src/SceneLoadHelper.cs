using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Drives the world load on its own object and destroys itself once finished, so each StartLoad
/// call needs a fresh helper.
/// </summary>
public class SceneLoadHelper : MonoBehaviour
{
    private GameObject loadingScreen;
    private Slider progressBar;
    private TMP_Text loadingText;
    private TMP_Text timerText;
    private long initialTime;

    public void StartLoad(string worldScene, GameObject loadingScreen, Slider progressBar, TMP_Text loadingText, TMP_Text timerText, long initialTime)
    {
        this.loadingScreen = loadingScreen;
        this.progressBar = progressBar;
        this.loadingText = loadingText;
        this.timerText = timerText;
        this.initialTime = initialTime;

        // All references are stored before the coroutine starts because LoadScenes reads them from
        // fields, not parameters.
        StartCoroutine(LoadScenes(worldScene));
    }

    IEnumerator LoadScenes(string worldScene)
    {
        string sharedScene = "Shared";

        if (loadingText != null) loadingText.text += $"\nLoading \"{worldScene}\" scene... ";

        // Load the world scene first
        AsyncOperation worldOperation = SceneManager.LoadSceneAsync(worldScene, LoadSceneMode.Single);
        // Single mode unloads the current scene, so this coroutine survives only if the helper's
        // object is kept across loads.
        while (!worldOperation.isDone)
        {
            // Fills the bar from 50% to 85%; a world progress of 0.9 shows 0.5 + 0.9 * 0.35 =
            // 0.815.
            UpdateProgress(0.5f + worldOperation.progress * 0.35f); // Progress 50-85%
            yield return null;
        }

        // Then load the shared scene after world scene is fully loaded
        if (loadingText != null) loadingText.text += $"\nLoading \"{sharedScene}\" scene... ";

        // Additive keeps the world scene loaded, so this must start only after the world load is
        // done or Single mode would unload it.
        AsyncOperation sharedOperation = SceneManager.LoadSceneAsync(sharedScene, LoadSceneMode.Additive);

        while (!sharedOperation.isDone)
        {
            // Covers the last 15% of the bar, so shared progress 0.5 shows 0.925.
            UpdateProgress(0.85f + sharedOperation.progress * 0.15f); // Progress 85-100%
            yield return null;
        }

        // Update timer text and complete the loading process
        UpdateTimer();
        yield return new WaitForSeconds(0.5f); // Small delay for smooth transition

        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false); // Hide the loading screen
        }

        // Runs after the loading screen is hidden, so nothing references the helper any more.
        Destroy(gameObject); // Destroy helper object after task completion
    }

    private void UpdateProgress(float progress)
    {
        if (progressBar != null)
        {
            progressBar.value = Mathf.Clamp01(progress);
        }    
    }

    private void UpdateTimer()
    {
        // initialTime must be Unix milliseconds in UTC; a start 2350 ms earlier prints "2.4s".
        double loadTime = ((System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - initialTime) / 1000.0);
        if (timerText != null)
        {
            timerText.text = $"{loadTime:F1}s"; // Display load time with one decimal point
        }
    }
}
