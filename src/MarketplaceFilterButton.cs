using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selects a marketplace filter identified by a Type. The selected state is shown only through the
/// button's normal colour.
/// </summary>
public class MarketplaceFilterButton : MonoBehaviour
{
    private Type _filterType;
    private Button button;
    private Color defaultColor;

    private void Awake()
    {
        // Get the Button component attached to this GameObject
        button = GetComponent<Button>();
        // Get the default button color using colors.normalColor
        defaultColor = button.colors.normalColor;
    }

    public void Initialize(Type filterType, Action<Type, MarketplaceFilterButton> onClickAction)
    {
        _filterType = filterType;
        // button is set in Awake and is null when there is no Button component. In that case no
        // click listener is ever attached.
        if (button != null)
        {
            // Add listener for button click events
            button.onClick.AddListener(() => onClickAction(_filterType, this));
        }
        else
        {
            Debug.LogError("MarketplaceFilterButton not found!");
        }
    }

    

    // Method to select or deselect the button
    public void SetSelected(bool isSelected)
    {
        ColorBlock colors = button.colors; // Get the button's colors
        // defaultColor was captured in Awake, so deselecting restores the original colour rather
        // than the last one set.
        colors.normalColor = isSelected ? colors.selectedColor : defaultColor;
        button.colors = colors; // Set the new colors back to the button
    }
}
