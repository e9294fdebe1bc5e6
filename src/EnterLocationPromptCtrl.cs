using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prompt shown while the hero stands on an enterable location; its button (or a click on the hero
/// while it is visible) enters the location.
/// </summary>
public class EnterLocationPromptCtrl : MonoBehaviour
{
    [SerializeField] private Button _enterButton;

    public bool IsVisible => gameObject.activeSelf;

    // Awake runs on the first activation when the prompt starts hidden, still before any click.
    private void Awake()
    {
        _enterButton.onClick.AddListener(EnterButtonClicked);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void EnterButtonClicked()
    {
        FindObjectOfType<Hero>().EnterCurrentLocation();
    }
}
