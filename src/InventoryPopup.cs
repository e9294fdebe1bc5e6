/*
 * Context popup for one inventory slot. SetItemSlot shows the item name and picks which action
 * buttons are visible, based on the item's exact type and where the hero is. Each button forwards
 * to the chosen ItemSlot. Drop and sell open a quantity modal from PopupManager, whose callback is
 * the slot's DropItem or SellItem and which receives the slot's quantity.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InventoryPopup : MonoBehaviour
{
  ItemSlot _itemSlot;
  PopupManager _popupManager;

  [SerializeField] TextMeshProUGUI _itemName;
  [SerializeField] Button _closeButton;
  [SerializeField] Button _useButton;
  [SerializeField] Button _equipButton;
  [SerializeField] Button _dropButton;
  [SerializeField] Button _sellButton;
  [SerializeField] Button _putMarketButton;

  /// <summary>
  /// Listeners are added and PopupManager is looked up on the object tagged UI here, so the buttons
  /// work only after Start has run.
  /// </summary>
  void Start()
  {
    _closeButton.onClick.AddListener(OnCloseButtonClick);
    _useButton.onClick.AddListener(OnUseButtonClick);
    _equipButton.onClick.AddListener(OnEquipButtonClick);
    _dropButton.onClick.AddListener(OnDropButtonClick);
    _sellButton.onClick.AddListener(OnSellButtonClick);
    _popupManager = GameObject.FindGameObjectWithTag("UI").GetComponent<PopupManager>();
  }

  public void SetItemSlot(ItemSlot itemSlot)
  {
    _itemSlot = itemSlot;
    _itemName.text = itemSlot.item.name;
    System.Type itemSOType = itemSlot.item.GetType();
    // Consumables get Use, weapons and armour get Equip, and any other type gets neither;
    // subclasses also get neither, because the comparison is exact.
    if (itemSOType == typeof(ConsumableSO))
    {
      _useButton.gameObject.SetActive(true);
      _equipButton.gameObject.SetActive(false);
    }
    else if (itemSOType == typeof(WeaponSO) || itemSOType == typeof(ArmourSO))
    {
      _useButton.gameObject.SetActive(false);
      _equipButton.gameObject.SetActive(true);
    }
    else
    {
      _useButton.gameObject.SetActive(false);
      _equipButton.gameObject.SetActive(false);
    }

    // Sell is shown only while the hero is in a shop.
    if (HeroStats.Instance.GetHeroIsInShop())
    {
      _sellButton.gameObject.SetActive(true);
    }
    else
    {
      _sellButton.gameObject.SetActive(false);
    }

    if (HeroStats.Instance.GetHeroIsInMarketplace())
    {
      _putMarketButton.gameObject.SetActive(false);
    }
    else
    {
      _putMarketButton.gameObject.SetActive(false);
    }
  }

  void OnCloseButtonClick()
  {
    gameObject.SetActive(false);
  }

  void OnUseButtonClick()
  {
    _itemSlot.UseItem();
  }

  void OnEquipButtonClick()
  {
    _itemSlot.EquipItem();
  }

  void OnDropButtonClick()
  {
    // The modal receives the slot's DropItem as its callback and the slot's current quantity.
    _popupManager.AddQuantityModal(_itemSlot.DropItem, "Drop items", "How many do you want to throw away?", _itemSlot.GetQuantity());
  }

  void OnSellButtonClick()
  {
    _popupManager.AddQuantityModal(_itemSlot.SellItem, "Sell items", "How many do you want to sell?", _itemSlot.GetQuantity());
  }
}
