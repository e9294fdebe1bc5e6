/*
 * Holds one Inspector-editable visibility flag for a tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour
{
    [SerializeField] private bool isTooltipVisible = false; // Track visibility state
}
