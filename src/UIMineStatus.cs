/*
 * Drives the mine status panel from mine enter and exit events raised by SpotMine and AreaMine and
 * from MineCtrl status updates. Its regenerate and learn actions go through PopupManager
 * confirmations that call back into MineCtrl. Entering a mine stores its MineSO and fills the
 * fixed labels, and each status update then chooses between the collection bar and the
 * all-collected view, and between occupation progress and the learn prompt. While the ores are
 * used up and the timestamp is still ahead, a coroutine counts down each second and re-applies the
 * last status once that time passes. Leaving a mine stops the countdown and clears the stored
 * mine, so later updates keep the panel hidden.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMineStatus : MonoBehaviour
{
    [SerializeField] private UIMenu _UIMenu;
    [SerializeField] private GameObject _mineStatusWrapper;
    [SerializeField] private TextMeshProUGUI _mineTitle;
    [SerializeField] private Image _toolImage;
    [SerializeField] private TextMeshProUGUI _toolQuantity;
    [SerializeField] private GameObject _toolDurabilityBarWrapper;
    [SerializeField] private Image _toolDurability;
    [SerializeField] private TextMeshProUGUI _toolDurabilityText;
    [SerializeField] private GameObject _occupationProgressBarWrapper;
    [SerializeField] private Image _occupationExp;
    [SerializeField] private TextMeshProUGUI _occupationExpText;

    [SerializeField] private GameObject _progressBarWrapper;
    [SerializeField] private Image _collected;
    [SerializeField] private TextMeshProUGUI _collectedText;

    [SerializeField] private GameObject _allCollectedWrapper; // Collected all
     [SerializeField] private TextMeshProUGUI _newAvailableInText;
    [SerializeField] private Transform _regenerateOresForMMButton;
    [SerializeField] private Transform _regenerateOresButton;
    [SerializeField] private Transform _learnButton;
    [SerializeField] private TextMeshProUGUI _learnButtonText;
    [SerializeField] private TextMeshProUGUI _notEnoughWPText;
    [SerializeField] private MineCtrl _mineCtrl;

    [SerializeField] private PopupManager _popupManager;

    /// <summary>
    /// These are filled in Awake from the wrapper objects. UIHelper.Show and Hide act on these
    /// groups instead of activating objects, so each wrapper needs a CanvasGroup.
    /// </summary>
    private CanvasGroup _allCollectedWrapperCanvasGroup;
    private CanvasGroup _toolDurabilityBarWrapperCanvasGroup;
    private CanvasGroup _occupationProgressBarWrapperCanvasGroup;
    private CanvasGroup _progressBarWrapperCanvasGroup;
    private CanvasGroup _regenerateOresForMMButtonCanvasGroup;
    private CanvasGroup _regenerateOresButtonCanvasGroup;
    private CanvasGroup _learnButtonCanvasGroup;
    private CanvasGroup _notEnoughWPTextCanvasGroup;


    /// <summary>
    /// These hold the last status and hero data from MineCtrl, so the MM regenerate click and the
    /// countdown can reuse them after the update has returned.
    /// </summary>
    private MineStatus _mineStatus;
    private HeroDataMining _heroData;
    private MineSO _mineInfo;
    private String _occupationName;


    void Awake()
    {
        // The return value is discarded here; Start calls it again and acts on the result.
        WorldProps.Instance.heroIsInMiningLocation();
        _allCollectedWrapperCanvasGroup = _allCollectedWrapper.GetComponent<CanvasGroup>();
        _toolDurabilityBarWrapperCanvasGroup = _toolDurabilityBarWrapper.GetComponent<CanvasGroup>();
        _occupationProgressBarWrapperCanvasGroup = _occupationProgressBarWrapper.GetComponent<CanvasGroup>();
        _progressBarWrapperCanvasGroup = _progressBarWrapper.GetComponent<CanvasGroup>();
        _regenerateOresForMMButtonCanvasGroup = _regenerateOresForMMButton.GetComponent<CanvasGroup>();
        _regenerateOresButtonCanvasGroup = _regenerateOresButton.GetComponent<CanvasGroup>();
        _learnButtonCanvasGroup = _learnButton.gameObject.GetComponent<CanvasGroup>();
        _notEnoughWPTextCanvasGroup = _notEnoughWPText.gameObject.GetComponent<CanvasGroup>();

        // This listener is added in Awake, which runs once per component, so enabling and
        // disabling the object does not add it twice.
        _learnButton.GetComponent<Button>().onClick.AddListener(learnOccupation);
    }

    void Start()
    {
        // When the hero starts in a mining location, the labels are filled from the mine that the
        // object tagged World reports. The panel still stays hidden until a status update arrives.
        if (WorldProps.Instance.heroIsInMiningLocation())
        {
            _mineInfo = GameObject.FindWithTag("World").GetComponent<World>().GetMineInfo();
            if (_mineInfo != null)
            {
                initialize();
            }
        }

        // The panel is hidden on every path here; only mineStatusUpdate shows it.
        UIHelper.Hide(_mineStatusWrapper.GetComponent<CanvasGroup>());

        _regenerateOresForMMButton.GetComponent<Button>().onClick.AddListener(RegenerateOresForMMButtonClick);
        _regenerateOresButton.GetComponent<Button>().onClick.AddListener(RegenerateOresButtonClick);
    }

    void initialize()
    {
        _mineTitle.text = _mineInfo.GetName();
        // A mine without a tool leaves the sprite null. GetOccupation, however, must return a
        // value, because its name is read directly.
        _toolImage.sprite = _mineInfo.GetTool()?.image;
        _occupationName = _mineInfo.GetOccupation().name;
        _learnButtonText.text = "Learn: " + _occupationName;
        _notEnoughWPText.text = "Not enough WP to learn " + _occupationName;
    }

    void RegenerateOresForMMButtonClick()
    {
        int currentMM = HeroStats.Instance.GetData().MM;
        // Seconds left until regeneration. A timestamp already passed gives a negative number,
        // which is clamped to 0 before pricing; a timestamp 600 s ahead passes 600 to
        // GetSpeedUpCost.
        long remainingSeconds = _mineStatus.timestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        int cost = SpeedUpCalculatorMinutes.GetSpeedUpCost((int)Math.Max(0, remainingSeconds));

        // If the hero lacks MM, a popup that opens the MM shop panel is offered instead of the
        // confirmation.
        if (cost > currentMM)
        {
            _popupManager.AddActionSmallPopup("Not enough MM", "Shop MM", "You don't have enough Maeteria Medallions to regenerate ores now.", openShop);
            return;
        }

        _popupManager.AddYesNoModal(
                   _mineCtrl.RegenerateOresForMMConfirmed,
                   "Regenerate Ores for MM",
                   "Do you want to regenerate ores now for Maeteria Medallions?",
                   $"Cost: {cost}MM (Maeteria Medallions)\nYou have {currentMM}MM"
               );

    }

    /// <summary>
    /// This is passed as the popup's action callback, and both arguments are ignored.
    /// </summary>
    private void openShop(object arg1, object arg2)
    {
        Debug.Log("Opening shop...");
        _UIMenu.ToggleMMPanel();
    }

    void RegenerateOresButtonClick()
    {
        _mineCtrl.RegenerateOres();
    }

    void OnEnable()
    {
        // The static events are subscribed in OnEnable and removed in OnDisable, so a disabled
        // panel gets no callbacks. Each += needs a matching -= below.
        MineCtrl.OnMineStatusUpdated += mineStatusUpdate;
        SpotMine.OnMineEnter += mineStatusInitialize;
        SpotMine.OnMineExit += mineStatusHide;
        AreaMine.OnMineEnter += mineStatusInitialize;
        AreaMine.OnMineExit += mineStatusHide;
    }

    void OnDisable()
    {
        MineCtrl.OnMineStatusUpdated -= mineStatusUpdate;
        SpotMine.OnMineEnter -= mineStatusInitialize;
        SpotMine.OnMineExit -= mineStatusHide;
        AreaMine.OnMineEnter -= mineStatusInitialize;
        AreaMine.OnMineExit -= mineStatusHide;
    }



    /// <summary>
    /// This only stores the mine and fills the labels; the panel waits for a MineCtrl update before
    /// it appears.
    /// </summary>
    private void mineStatusInitialize(MineSO locationSO)
    {
        _mineInfo = locationSO;

        if (_mineInfo != null)
        {
            initialize();
        }
    }

    /// <summary>
    /// Leaving the mine ends its countdown and forgets the mine, so a later status update hides the
    /// panel; entering a mine loads its status again, which restarts the countdown.
    /// </summary>
    private void mineStatusHide()
    {
        StopAllCoroutines();
        _mineInfo = null;
        UIHelper.Hide(_mineStatusWrapper.GetComponent<CanvasGroup>());
    }

    private void mineStatusUpdate(MineStatus mineStatus, HeroDataMining heroData)
    {
        // With no mine stored, either before entering or after leaving, an update only hides the
        // panel.
        if (_mineInfo == null)
        {
            UIHelper.Hide(_mineStatusWrapper.GetComponent<CanvasGroup>());
            return;
        }

        _mineStatus = mineStatus;
        _heroData = heroData;

        int occupationLevel = 0;

        if (heroData != null)
        {
            _toolQuantity.text = "x" + heroData.toolCount.ToString();

            // The level stays 0 unless the hero has some experience, and a level of 0 leads to the
            // learn prompt below. For example, 150 exp between level bounds 100 and 200 fills
            // (150-100)/(200-100) = 0.5.
            if (heroData.occupationExp > 0)
            {
                occupationLevel = heroData.occupationLevel;
                int levelMinExp = heroData.occupationExpCurrentLevel;
                int levelMaxExp = heroData.occupationExpNextLevel;
                _occupationExp.fillAmount = (float)(heroData.occupationExp - levelMinExp) / (levelMaxExp - levelMinExp);
                _occupationExpText.text = _occupationName + " (level " + occupationLevel + "), exp: " + heroData.occupationExp + " / " + levelMaxExp;
            }

            if (heroData.toolDurabilityMax > 0)
            {
                UIHelper.Show(_toolDurabilityBarWrapperCanvasGroup);
                // For example, a durability of 30 out of a maximum of 120 fills 0.25. A maximum of
                // 0 hides the bar instead, so that case never divides.
                _toolDurability.fillAmount = (float)heroData.toolDurability / heroData.toolDurabilityMax;
                _toolDurabilityText.text = "Durability " + heroData.toolDurability + "/" + heroData.toolDurabilityMax;
            }
            else
            {
                UIHelper.Hide(_toolDurabilityBarWrapperCanvasGroup);
            }
        }

        // A total of 0 also lands here, since 0 >= 0. The occupation bar shown in this branch can
        // be hidden again by the level check further down, which runs later and wins.
        if (mineStatus.collected >= mineStatus.total)
        {
            DateTime minetimestamp = DateTimeOffset.FromUnixTimeSeconds(mineStatus.timestamp).UtcDateTime;
            DateTime now = DateTime.UtcNow;

            UIHelper.Show(_occupationProgressBarWrapperCanvasGroup);
            UIHelper.Hide(_progressBarWrapperCanvasGroup);

            UIHelper.Show(_allCollectedWrapperCanvasGroup);
            UIHelper.Hide(_learnButtonCanvasGroup);

            // A future timestamp means regenerating now costs MM, and a countdown runs until then;
            // otherwise the free regenerate button is offered.
            if (minetimestamp > now)
            {
                UIHelper.Show(_regenerateOresForMMButtonCanvasGroup);
                UIHelper.Hide(_regenerateOresButtonCanvasGroup);

                StartCoroutine(timerUpdateLoop());
            }
            else
            {
                UIHelper.Hide(_regenerateOresForMMButtonCanvasGroup);
                UIHelper.Show(_regenerateOresButtonCanvasGroup);
                _newAvailableInText.text = "Click here to re-generate resources...";
            }
        }
        else
        {
            UIHelper.Show(_progressBarWrapperCanvasGroup);
            UIHelper.Hide(_allCollectedWrapperCanvasGroup);

            _collectedText.text = "Mined " + mineStatus.collected + " / " + mineStatus.total;
            // For example, 3 of 10 mined fills 0.3; the total here is always above collected, so
            // it is never 0.
            _collected.fillAmount = (float)mineStatus.collected / mineStatus.total;
        }

        if (occupationLevel > 0)
        {
            UIHelper.Show(_occupationProgressBarWrapperCanvasGroup);
            UIHelper.Hide(_learnButtonCanvasGroup);
        }
        else
        {
            UIHelper.Hide(_occupationProgressBarWrapperCanvasGroup);
            // The confirmation states a cost of 3 WP, so a hero with 2 or fewer sees the
            // not-enough message instead of the button.
            if (HeroStats.Instance.GetData().wisdom_points <= 2)
            {
                UIHelper.Show(_notEnoughWPTextCanvasGroup);
                UIHelper.Hide(_learnButtonCanvasGroup);
            }
            else
            {
                UIHelper.Hide(_notEnoughWPTextCanvasGroup);
                UIHelper.Show(_learnButtonCanvasGroup);
            }
        }

        // The wrapper is shown last, after every part has been set for this status.
        UIHelper.Show(_mineStatusWrapper.GetComponent<CanvasGroup>());
    }

    private void learnOccupation()
    {
        String occupationName = _occupationName;
        int wp = HeroStats.Instance.GetData().wisdom_points;

        // This only builds the prompt with the current WP; the learning itself happens in
        // MineCtrl.LearnOccupationConfirmed after the hero confirms.
        _popupManager.AddYesNoModal(
                   _mineCtrl.LearnOccupationConfirmed,
                   occupationName,
                   "Do you want to learn the " + occupationName + " occupation? You can gather resources without it, but mastering this occupation lets you collect much more per session.",
                   $"Cost: 3WP (Wisdom Points)\nYou have {wp}WP"
               );
    }

    /// <summary>
    /// Refreshes the countdown every second. Once the timestamp passes, the status is re-applied
    /// with the last hero data, which switches to the free regenerate button.
    /// </summary>
    private IEnumerator timerUpdateLoop()
    {
        // The target time is converted once, when the loop starts, from the status that was
        // current then.
        var dateTimeFromUnix = DateTimeOffset.FromUnixTimeSeconds(_mineStatus.timestamp).UtcDateTime;
        while (true)
        {
            timerUpdate();

            DateTime now = DateTime.UtcNow;

            if (dateTimeFromUnix < now)
            {
                // Re-applying the status now takes the past-timestamp path, which shows the free
                // regenerate button. The yield break then ends this loop.
                mineStatusUpdate(_mineStatus, _heroData);
                yield break;
            }

            yield return new WaitForSeconds(1f);
        }
    }

    void timerUpdate()
    {
        // The remaining time is formatted from the Unix-seconds timestamp on every tick, so the
        // text follows the clock.
        string remaining = DatetimeFormatter.GetRemainingTimeInHoursMinutesSeconds(_mineStatus.timestamp);
        _newAvailableInText.text = "New available in: " + remaining;
    }
}
