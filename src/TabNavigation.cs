using UnityEngine;
using TMPro;

public class TabNavigation : MonoBehaviour
{
    /// <summary>
    /// The array order is the intended field order; GetSelectedInputField returns the first focused
    /// one, or null.
    /// </summary>
    public TMP_InputField[] inputFields; // Drag all input fields here in the correct order

    void Update()
    {
    }

    TMP_InputField GetSelectedInputField()
    {
        foreach (TMP_InputField field in inputFields)
        {
            if (field.isFocused)
                return field;
        }
        return null; // No field is focused
    }
}
