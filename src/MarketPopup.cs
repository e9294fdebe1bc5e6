/*
 * A popup for one MarketItemSlot where the player picks an amount with a slider and then buys it
 * or withdraws their own listing. Start wires the buttons and slider and finds PopupManager on the
 * object tagged "UI". SetItemSlot must run before the slider is used, because the slider handler
 * reads the stored slot. The buy and revoke buttons hand the chosen amount to the slot, which does
 * the request.
 */
using System;
using Newtonsoft.Json;
using Proyecto26;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using UnityEngine.UI;

public class MarketPopup : MonoBehaviour
{
    private MarketItemSlot _marketItemSlot;
    private PopupManager _popupManager;
    private int _price;
    
    [SerializeField] private TextMeshProUGUI _itemName;
    [SerializeField] private TextMeshProUGUI _quantity;
    [SerializeField] private TextMeshProUGUI _priceText;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _buyButton;
    [SerializeField] private Button _revokeButton;
    [SerializeField] private Slider _amountSlider;
    [SerializeField] private TextMeshProUGUI _selectedAmount;

    [SerializeField] private TextMeshProUGUI _totalPriceLabel;
    [SerializeField] private TextMeshProUGUI _totalPrice;

    private void Start()
    {
        _closeButton.onClick.AddListener(OnCloseButtonClick);
        _buyButton.onClick.AddListener(OnBuyButtonClick);
        _revokeButton.onClick.AddListener(OnRevokeButtonClick);
        _popupManager = GameObject.FindGameObjectWithTag("UI").GetComponent<PopupManager>();
        _amountSlider.onValueChanged.AddListener(amountSliderChange);
    }

    private void amountSliderChange(float value)
    {
        // Setting the value below 1 snaps it back, which fires this handler again with 1.
        if (value < 1){
            _amountSlider.value = 1;
        }
        _selectedAmount.text = ((int)_amountSlider.value).ToString();
        if (!_marketItemSlot.IsMyItem()){
            // Total is amount times unit price: slider 3 at price 20 shows 60. The cast truncates,
            // so 2.7 counts as 2.
            _totalPrice.text = ((int)_amountSlider.value * _price).ToString();
        }
    }

    public void SetItemSlot(MarketItemSlot itemSlot)
    {
        _marketItemSlot = itemSlot;
        _itemName.text = itemSlot.GetItem().name;
        _quantity.text = itemSlot.GetQuantity().ToString();
        this._price = itemSlot.GetPrice();
        _priceText.text = _price.ToString();

        // Set maxValue and disable the slider if quantity is 1
        if (itemSlot.GetQuantity() == 1)
        {
            _amountSlider.maxValue = 1;
            _amountSlider.interactable = false;
        }
        else
        {
            _amountSlider.maxValue = itemSlot.GetQuantity();
            _amountSlider.interactable = true;
        }

        // Reset slider value to 1 and update amount text
        _amountSlider.value = 1;
        _selectedAmount.text = "1";
        
        // With the amount reset to 1, the total equals one unit price.
        _totalPrice.text = _priceText.text;

        // Own listings show only the revoke button and hide the total, since no price is paid.
        if (itemSlot.IsMyItem()){
            _revokeButton.gameObject.SetActive(true);
            _buyButton.gameObject.SetActive(false);
            _totalPriceLabel.gameObject.SetActive(false);
            _totalPrice.gameObject.SetActive(false);
            return;
        }
        _revokeButton.gameObject.SetActive(false);
        _buyButton.gameObject.SetActive(true);
        _totalPriceLabel.gameObject.SetActive(true);
        _totalPrice.gameObject.SetActive(true);


    }

    private void OnCloseButtonClick()
    {
        // Destroys the whole popup object, so a later popup needs a new instance.
        Object.Destroy(gameObject);
    }

    private void OnBuyButtonClick(){
        // The int is boxed into BuyItem's object parameter, which casts it back.
        this._marketItemSlot.BuyItem((int)this._amountSlider.value);

    }

    private void OnRevokeButtonClick(){
        this._marketItemSlot.RevokeItem((int)this._amountSlider.value);

    }
}
