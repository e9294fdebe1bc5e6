using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu opened by right-clicking another hero: shows the hero's text and a button that attacks
/// that hero (PvP) and closes the menu. Hero shows it through its CanvasGroup after Init.
/// </summary>
public class ActionMenu : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _heroText;
    [SerializeField] private Button _attackButton;

    private CanvasGroup _canvasGroup;
    private int _heroId;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _attackButton.onClick.AddListener(AttackButtonClicked);
    }

    private void Start()
    {
        // Closed until a hero is right-clicked
        UIHelper.Hide(_canvasGroup);
    }

    /// <summary>
    /// Sets the target hero, e.g. (12, "Aria, Elf, lvl 3").
    /// </summary>
    public void Init(int heroId, string text)
    {
        _heroId = heroId;
        _heroText.text = text;
    }

    private void AttackButtonClicked()
    {
        // The scene's HeroesCtrl checks both heroes and asks the server for the fight.
        FindObjectOfType<HeroesCtrl>().StartPvpFight(_heroId);
        UIHelper.Hide(_canvasGroup);
    }
}
