using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every panel starts hidden and hides itself when its close button is pressed.
/// </summary>
public class UIPanelWrapper : MonoBehaviour
{
    void Start()
    {
        // Find the Close Button (adjust path if nested deeper)
        GameObject closeButtonObj = transform.Find("Top Bar/CloseButton")?.gameObject;
        if (closeButtonObj == null)
        {
            // Fallback for flat hierarchy
            closeButtonObj = transform.Find("CloseButton")?.gameObject;
        }

        if (closeButtonObj == null)
        {
            Debug.LogError("CloseButton not found!");
        }
        else
        {
            closeButtonObj.GetComponent<Button>().onClick.AddListener(HideUIPanel);
        }

        // Explicitly call HideUIPanel() on the child
        HideUIPanel();
    }

    public void HideUIPanel()
    {
        // Requires a CanvasGroup on the same GameObject; without one this throws.
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0f;
    }
}
