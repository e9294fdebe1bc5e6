/*
 * Drives one filled queue entry from countdown to collection. Initialize turns the server's
 * ready_in_seconds into an absolute Unix ready time, and Update recomputes the countdown from it
 * every frame, switching once to a Ready state that makes the whole slot clickable. While time
 * remains, the player can pay MM to speed up through a confirmation modal; once ready, clicking
 * collects. A successful server response on either path plays the fly effect, destroys the slot
 * and raises OnItemCollected, which the owning queue uses to free a place. Initialize needs an
 * object tagged UI carrying a PopupManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;

public class ProdQueueSlot : MonoBehaviour
{
    private ItemSO _producedItem;
    private ProdQueueItem _prodQueueItem;
    /// <summary>
    /// _prodStarted stays false until Initialize, so Update does nothing on an unset slot;
    /// _prodEnded makes the collect listener get added only once.
    /// </summary>
    private bool _prodStarted = false;
    private bool _prodEnded = false;
    private int _secondsRemaining;
    private long _readyAtUnixTimestamp;
    private Button _button;
    [SerializeField] private Image producedImage;
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private Image quantityBg;
    [SerializeField] private TextMeshProUGUI quantityText;
    [SerializeField] private Button getNowButton;
    [SerializeField] private TextMeshProUGUI getNowButtonText;
    [SerializeField] private GameObject _getNowButtonWrapper;
    [SerializeField] private GameObject _collectTextWrapper;
    private CanvasGroup _getNowButtonWrapperCanvasGroup;
    private CanvasGroup _collectTextWrapperCanvasGroup;
    private PopupManager _popupManager;
    /// <summary>
    /// Carries the slot, the produced item, the server's hero item record and the collected
    /// quantity; raised after the slot schedules its own destruction.
    /// </summary>
    public event Action<ProdQueueSlot, ItemSO, HeroItem, int> OnItemCollected;
    private void Awake() 
    {
        _button = GetComponent<Button>();
        _getNowButtonWrapperCanvasGroup = _getNowButtonWrapper.GetComponent<CanvasGroup>();
        _collectTextWrapperCanvasGroup = _collectTextWrapper.GetComponent<CanvasGroup>();
    }

    public void Initialize(ItemSO itemSO, ProdQueueItem prodQueueItem)
    {
        _popupManager = GameObject.FindGameObjectWithTag("UI").GetComponent<PopupManager>();
        _prodStarted = true;
        _producedItem = itemSO;
        _prodQueueItem = prodQueueItem;
        producedImage.sprite = itemSO.image;
        name.text = itemSO.name;
        quantityText.text = prodQueueItem.quantity.ToString();

        // Store the readyAt timestamp
        _secondsRemaining = prodQueueItem.ready_in_seconds;
        // Example: ready_in_seconds 90 read at Unix time 1000 gives a ready time of 1090, so the
        // countdown follows the clock rather than counted ticks.
        _readyAtUnixTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _secondsRemaining;
        // Zero or negative seconds means the item was already finished on load, so the slot starts
        // Ready with the collect listener attached and the speed-up button hidden.
        if (_secondsRemaining > 0) // It's a new production
        {
            int MMCost = SpeedUpCalculatorMinutes.GetSpeedUpCost(_secondsRemaining);
            getNowButtonText.text = ">> " + MMCost + " MM";
            getNowButton.onClick.AddListener(speedUpProduction);
            UIHelper.Hide(_collectTextWrapperCanvasGroup);
        }
        else
        {
            UIHelper.Hide(_getNowButtonWrapperCanvasGroup);
            UIHelper.Show(_collectTextWrapperCanvasGroup);
            status.text = "Ready!";
            transform.GetComponent<Image>().color = new Color(0, 255, 0, 255);
            _button.onClick.AddListener(collectItem);
            _prodEnded = true;
        }
    }

    private void Update()
    {
        if (!_prodStarted) return;

        // Clamped at zero so a passed ready time reads 0: ready time 1090 at clock 1095 gives 0
        // and selects the Ready branch.
        _secondsRemaining = (int)Math.Max(0, _readyAtUnixTimestamp - DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        if (_secondsRemaining > 0)
        {
            status.text = DatetimeFormatter.FormatDurationCompact(_secondsRemaining);
            UIHelper.Hide(_collectTextWrapperCanvasGroup);
            int MMCost = SpeedUpCalculatorMinutes.GetSpeedUpCost(_secondsRemaining);
            getNowButtonText.text = ">> " + MMCost +" MM";
        }
        else
        {
            UIHelper.Hide(_getNowButtonWrapperCanvasGroup);
            UIHelper.Show(_collectTextWrapperCanvasGroup);
            status.text =  "Ready!";
            // Only the first ready frame recolors the slot and adds the listener; later frames
            // just reapply the text and visibility.
            if (!_prodEnded) 
            {
                // Change slot color to green
                transform.GetComponent<Image>().color = new Color(0, 255, 0, 255);
                _button.onClick.AddListener(collectItem);
                _prodEnded = true;
            }
        }
    }
    /// <summary>
    /// Compares the cost with the locally known MM balance first; on shortage no modal opens and no
    /// request is sent.
    /// </summary>
    public void speedUpProduction()
    {
        int MMCost = SpeedUpCalculatorMinutes.GetSpeedUpCost(_secondsRemaining);
        int currentMM = HeroStats.Instance.GetData().MM;
        if (MMCost > currentMM)
        {
            _popupManager.AddGenericSmallPopup("Not enough MM", "You need " + MMCost + " MM but only have " + currentMM + " MM.");
            return;
        }
        _popupManager.AddYesNoModal(speedUpConfirmed, "Speed Up Production", "Finish this production instantly?",
            "Cost: " + MMCost + " MM\nYou have: " + currentMM + " MM");
    }
    /// <summary>
    /// Handles three response shapes: success means the item was finished and collected in one
    /// step; speedup_success alone means only the wait was skipped; anything else is shown as a
    /// failure.
    /// </summary>
    private void speedUpConfirmed(object obj, object obj2)
    {
        var helper = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/production/speed-up-production",
            Params = new Dictionary<string, string>
            {
                { "produced_item_id", _prodQueueItem.id.ToString() },
            },
            EnableDebug = true,
        };

        RestClient.Post(helper)
            .Then(res =>
            {
                Debug.Log(res.Text);
                var collectionResponse = JsonConvert.DeserializeObject<CollectProducedResponse>(res.Text);
                if (collectionResponse.success)
                {
                    ShowCollectionVisualEffects(_producedItem, collectionResponse.quantity);
                    HeroStats.Instance.updateNumericStat("MM", collectionResponse.new_mm);
                    HeroStats.Instance.updateNumericStat("baggage_taken",collectionResponse.baggage_taken);
                    getNowButton.onClick.RemoveListener(speedUpProduction);
                    Destroy(transform.gameObject);
                    // Destroy is deferred to the end of the frame, so handlers still receive a
                    // live reference to this slot.
                    OnItemCollected?.Invoke(this, _producedItem, collectionResponse.heroItem, collectionResponse.quantity);
                }
                else if (collectionResponse.speedup_success)
                {
                    HeroStats.Instance.updateNumericStat("MM", collectionResponse.new_mm);
                    // A ready time of 0 makes the next Update see no time left and switch to
                    // Ready, which adds the collect listener.
                    _readyAtUnixTimestamp = 0;
                    getNowButton.onClick.RemoveListener(speedUpProduction);
                    _popupManager.AddGenericSmallPopup("Speed Up Done", collectionResponse.message);
                }
                else
                {
                    Debug.Log("Speed up failed. Error: " + collectionResponse.message);
                    _popupManager.AddGenericSmallPopup("Speed Up Failed", collectionResponse.message);
                }
                // Runs on every parsed response; a transport error only reaches Catch, which logs
                // and leaves the slot unchanged.
                RestClient.ClearDefaultParams();
                return;
            })
            .Catch(err => {
                Debug.Log(err.Message);
                return;
            });
    }
    /// <summary>
    /// Wired to the slot's own button only once the countdown reaches zero, in Initialize or in
    /// Update.
    /// </summary>
    private void collectItem()
    {
        Debug.Log("collecting "+_producedItem.guid+", _prodQueueItem.id="+_prodQueueItem.id);
        var helper = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/production/collect-produced",
            Params = new Dictionary<string, string>
            {
                { "produced_item_id", _prodQueueItem.id.ToString() },
            },
            EnableDebug = true,
        };

        RestClient.Post(helper)
            .Then(res =>
            {
                Debug.Log(res.Text);
                var collectionResponse = JsonConvert.DeserializeObject<CollectProducedResponse>(res.Text);
                if (collectionResponse.success)
                {
                    ShowCollectionVisualEffects(_producedItem, collectionResponse.quantity);
                    // Removing the listener keeps further clicks before destruction from sending a
                    // second collect request.
                    _button.onClick.RemoveListener(collectItem);
                    Destroy(transform.gameObject);
                    HeroStats.Instance.updateNumericStat("baggage_taken",collectionResponse.baggage_taken);
                    OnItemCollected?.Invoke(this,_producedItem, collectionResponse.heroItem, collectionResponse.quantity);
                }
                else
                {
                    Debug.Log("Not collected. Error: " + collectionResponse.message);
                    _popupManager.AddGenericSmallPopup("Can't collect", collectionResponse.message);
                }
                RestClient.ClearDefaultParams();
                return;
            })
            .Catch(err => {
                Debug.Log(err.Message);
                return;
            })
            ;
    }
    /// <summary>
    /// Lowers the cached count by one; Update overwrites _secondsRemaining from the ready timestamp
    /// on the next frame.
    /// </summary>
    public void DecreaseTimeRemainingByOneSecond()
    {
        _secondsRemaining--;
    }
    private void ShowCollectionVisualEffects(ItemSO item, int quantity)
    {
        // Skips the effect when there is no image to show; a missing spawner instance also skips
        // it.
        if (item == null || item.image == null)
        {
            return;
        }

        Vector3 itemPosition = GetUIElementWorldPosition();
        if (InventoryFlyFxSpawner.Instance != null)
        {
            InventoryFlyFxSpawner.Instance.Fly(item.image, itemPosition, quantity);
        }
    }
    private Vector3 GetUIElementWorldPosition()
    {
        var rect = GetComponent<RectTransform>();
        if (rect == null || Camera.main == null)
        {
            return transform.position;
        }

        var canvas = GetComponentInParent<Canvas>();
        // Screen-space overlay canvases need a null camera for WorldToScreenPoint; other modes use
        // the canvas's own camera.
        Camera uiCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? canvas.worldCamera
            : null;
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(uiCamera, rect.position);
        // Projects the screen point back into world space at a depth of 10 units from the main
        // camera.
        return Camera.main.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 10f));
    }
}
