using UnityEngine;

/// <summary>
/// Shows and hides panels through their CanvasGroup, without deactivating the object: a hidden
/// panel is fully transparent and takes no clicks.
/// </summary>
public static class UIHelper
{
    public static void Show(CanvasGroup canvasGroup)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
    }

    public static void Hide(CanvasGroup canvasGroup)
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0f;
    }
}
