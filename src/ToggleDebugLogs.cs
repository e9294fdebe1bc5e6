/*
 * Toggles the debug log object with the D key through an InputAction built in code, which is
 * active only while this component is enabled and is disposed on destroy.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class ToggleDebugLogs : MonoBehaviour
{
    [SerializeField] private GameObject debugLogs;
    [SerializeField] private TMP_InputField shoutboxInputField;

    private InputAction toggleAction;

    private void Awake()
    {
        toggleAction = new InputAction(
            name: "Toggle",
            type: InputActionType.Button,
            binding: "<Keyboard>/d"
        );

        // Subscribe to performed event
        toggleAction.performed += Toggle;
    }

    private void OnEnable()
    {
        toggleAction.Enable();
    }

    private void OnDisable()
    {
        toggleAction.Disable();
    }

    private void Toggle(InputAction.CallbackContext context)
    {
        // Skips while the shoutbox field has focus, so typing a d into chat does not flip the
        // logs.
        if (shoutboxInputField != null && shoutboxInputField.isFocused)
            return;

        debugLogs.SetActive(!debugLogs.activeSelf);
    }

    private void OnDestroy()
    {
        toggleAction.performed -= Toggle;
        toggleAction.Dispose();
    }
}
