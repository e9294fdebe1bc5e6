/*
 * Shows at most one minimap tooltip at a time: the given hidden tooltip is cloned into an overlay
 * container, activated and placed 40 units above its parent's local position, and hiding destroys
 * that single clone.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MinimapTooltipManager : MonoBehaviour {
    [SerializeField] private RectTransform overlayContainer;
    [SerializeField] private RectTransform minimapRect;

    private GameObject activeTooltipClone;

    public void ShowTooltip(GameObject tooltip) {
        // With no overlay container nothing is shown, and an earlier clone is left in place.
        if (!overlayContainer) {
            return;
        }

        // A second enter before an exit replaces the earlier clone.
        if (activeTooltipClone != null) {
            Destroy(activeTooltipClone);
        }
        activeTooltipClone = Instantiate(tooltip, overlayContainer);
        activeTooltipClone.name = tooltip.name + " (Clone)";
        activeTooltipClone.SetActive(true);
        
        Vector3 parentPosition = tooltip.transform.parent.localPosition;
        RectTransform tooltipRectTransform = activeTooltipClone.GetComponent<RectTransform>();
        Vector3 offsetPosition = new Vector3(0f, 40f, 0f);

        tooltipRectTransform.localPosition = parentPosition + offsetPosition;
    }

    public void HideTooltip(GameObject tooltip) {
        if (activeTooltipClone != null) {
            Destroy(activeTooltipClone);
        }
    }
}
