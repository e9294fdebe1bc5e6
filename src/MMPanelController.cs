/*
 * Shows the hero's MM amount, plus a close button that hands control back to UIMenu. The text is
 * set in Start and again whenever the static HeroStats.OnHeroDataUpdated event fires while the
 * panel is enabled.
 */
using UnityEngine;
using TMPro;

public class MMPanelController : MonoBehaviour
{
    private HeroStats _heroStats;

    [SerializeField]
    private UIMenu _UIMenu;

    [SerializeField]
    TextMeshProUGUI _mmAmountText;

    private void Awake()
    {
        _heroStats = HeroStats.Instance;
    }

    private void Start()
    {

        // Found by child path, so renaming "Top Bar" or "CloseButton" in the hierarchy breaks this
        // lookup.
        var closeButton = transform.Find("Top Bar/CloseButton").gameObject.GetComponent<UnityEngine.UI.Button>();

        closeButton.onClick.AddListener(menuButtonClicked);

        _heroStats.TriggerHeroStatsUpdate();
        HeroFullData heroData = _heroStats.GetData();
        Debug.Log("MM: "+heroData.MM.ToString());
        _mmAmountText.text = "Your MM: " + heroData.MM.ToString();
    }

    private void OnEnable()
    {
        HeroStats.OnHeroDataUpdated += heroStatsUpdate;
    }

    private void OnDisable()
    {
        // The event is static, so without this it would keep calling into the component after it
        // is disabled or destroyed.
        HeroStats.OnHeroDataUpdated -= heroStatsUpdate;
    }

    private void heroStatsUpdate()
    {
        HeroFullData heroData = _heroStats.GetData();
        _mmAmountText.text = "Your MM: " + heroData.MM.ToString();
    }


    private void menuButtonClicked()
    {
        _UIMenu.menuButtonClicked();
    }


}
