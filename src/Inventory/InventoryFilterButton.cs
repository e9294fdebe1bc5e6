using System;
using UnityEngine;
using UnityEngine.UI;


namespace Inventory
{
    public class InventoryFilterButton : MonoBehaviour
    {
        private Type _filterType;
        private Button button;
        private Color defaultColor;

        private void Awake()
        {
            // Cache the button and default color on Awake to avoid fetching them multiple times
            button = GetComponent<Button>();
            // The unselected color is captured before any selection changes it, so deselecting can
            // restore it.
            defaultColor = button.colors.normalColor;
        }

        // Initialize the filter button with the type it should filter by and a callback action
        public void Initialize(Type filterType, Action<Type, InventoryFilterButton> onClickAction)
        {
            _filterType = filterType;

            // Awake does not run on an inactive object, so button stays null there and no listener
            // is added.
            if (button != null)
            {
                // Add listener with anonymous method to pass the button reference
                button.onClick.AddListener(() => onClickAction(_filterType, this));
            }
            else
            {
                Debug.LogError("Button not found!");
            }
        }

        // Function to update button color and maintain selection
        public void SetSelected(bool isSelected)
        {
            var colors = button.colors;
            // The selected color is stored as the normal color so the highlight stays after focus
            // moves elsewhere.
            colors.normalColor = isSelected ? colors.selectedColor : defaultColor;
            button.colors = colors;
        }
    }
}
