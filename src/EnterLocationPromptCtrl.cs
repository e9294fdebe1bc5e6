using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prompt shown while the hero stands on an enterable location; its button (or a click on the hero
/// while it is visible) enters the location. It names the location the hero stands on.
/// </summary>
public class EnterLocationPromptCtrl : MonoBehaviour
{
    [SerializeField] private Button _enterButton;
    [SerializeField] private TMP_Text _locationName;

    public bool IsVisible => gameObject.activeSelf;

    // Awake runs on the first activation when the prompt starts hidden, still before any click.
    private void Awake()
    {
        _enterButton.onClick.AddListener(EnterButtonClicked);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Vector2 hero = FindObjectOfType<Hero>().transform.position;
        foreach (Location location in FindObjectsOfType<Location>())
        {
            if ((Vector2)location.transform.position == hero) _locationName.text = location.locationSO.name;
        }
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
