/*
 * Shows and hides this component's own GameObject. A private flag turns duplicate Show or Hide
 * calls into no-ops, and two context-menu entries run them from the Inspector.
 */
using UnityEngine;

public class HealthTooltip : MonoBehaviour
{
    /// <summary>
    /// Starts false regardless of whether the object begins active, so HideTooltip does nothing
    /// until ShowTooltip has been called.
    /// </summary>
    private bool isTooltipVisible = false;

    /// <summary>
    /// Show the tooltip
    /// </summary>
    public void ShowTooltip()
    {
        if (isTooltipVisible)
            return;

        isTooltipVisible = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hide the tooltip
    /// </summary>
    public void HideTooltip()
    {
        if (!isTooltipVisible)
            return;

        isTooltipVisible = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggle tooltip visibility
    /// </summary>
    public void ToggleTooltip()
    {
        if (isTooltipVisible)
            HideTooltip();
        else
            ShowTooltip();
    }

    [ContextMenu("Test Show Tooltip")]
    public void TestShowTooltip()
    {
        ShowTooltip();
    }

    [ContextMenu("Test Hide Tooltip")]
    public void TestHideTooltip()
    {
        HideTooltip();
    }
}
