/*
 * A popup for listing an inventory ItemSlot on the market: a price field and an amount slider,
 * with the total shown as amount times unit price. The list button passes both to
 * ItemSlot.PutOnMarket. Closing only deactivates the object, so the same instance can be reused by
 * calling SetItemSlot again. Start registers all listeners.
 */
using System;
using Newtonsoft.Json;
using Proyecto26;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using UnityEngine.UI;

public class PutOnMarketPopup : MonoBehaviour
{
    private ItemSlot _itemSlot;
    
    [SerializeField] private TextMeshProUGUI _itemName;

    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _putOnMarketButton;
    [SerializeField] private TMP_InputField _priceInput;
    [SerializeField] private Slider _amountSlider;
    [SerializeField] private TextMeshProUGUI _selectedAmount;
    [SerializeField] private TextMeshProUGUI _availableAmount;

    [SerializeField] private TextMeshProUGUI _totalPriceLabel;
    [SerializeField] private TextMeshProUGUI _totalPrice;

    private void Start()
    {
        _closeButton.onClick.AddListener(OnCloseButtonClick);
        _putOnMarketButton.onClick.AddListener(OnPutOnMarketButtonClick);
        _amountSlider.onValueChanged.AddListener(amountSliderChange);
        _priceInput.onValueChanged.AddListener(priceInputChange);
    }

    private void priceInputChange(string value)
    {
        int result;
        // Text that does not parse leaves result at 0, so empty or non-numeric input is reset to
        // "1" just like 0 or a negative price.
        int.TryParse(_priceInput.text, out result);
        if (result < 1)
        {
            // Prices below 1 are reset to 1
            _priceInput.text = "1";
        }
        _priceInput.text = _priceInput.text; 
        // Recomputed from the field text: amount 4 at price 25 shows 100.
        _totalPrice.text = ((int)_amountSlider.value * this.pricePerUnit()).ToString();
    }

    private void amountSliderChange(float value)
    {
        // Snapping back to 1 fires this handler again with the new value.
        if (value < 1){
            _amountSlider.value = 1;
        }
        _selectedAmount.text = ((int)_amountSlider.value).ToString();
        _totalPrice.text = ((int)_amountSlider.value * this.pricePerUnit()).ToString();
    }

    public void SetItemSlot(ItemSlot itemSlot)
    {
        _itemSlot = itemSlot;
        _itemName.text = itemSlot.item.name;
        // The price starts at 1, and the matching total of 1 is set at the end.
        _priceInput.text = "1";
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
        _availableAmount.text = itemSlot.GetQuantity().ToString();
        _totalPrice.text = _priceInput.text;
    }
    
    private void OnCloseButtonClick()
    {
        gameObject.SetActive(false);
    }

    private void OnPutOnMarketButtonClick()
    {
        // The slider value is truncated to an int before listing.
        _itemSlot.PutOnMarket((int)_amountSlider.value, this.pricePerUnit());
    }

    /// <summary>
    /// When the text does not parse, a warning is logged and 0 is returned.
    /// </summary>
    private int pricePerUnit(){
        int result;
        if (int.TryParse(_priceInput.text, out result))
        {
            Debug.Log("Valid integer: " + result);
        }
        else
        {
            Debug.LogWarning("Invalid input! Please enter a number.");
        }
        return result;
    }
    
}
