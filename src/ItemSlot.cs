/*
 * One stack in the hero's inventory grid. It holds the item definition, the server baggage id and
 * the quantity, shows icon, count and a durability bar, and sends drop, sell and market requests.
 * A left click raises OnInvPopupOpened with this slot. A right click closes the popup with null,
 * then uses consumables or raises OnItemEquip for weapons and armour. Weapons and armour can also
 * be dragged: a clone follows the pointer, and releasing over an object tagged EquipmentSlot calls
 * itemSlotDragEndedCallback. Server changes update local state only on success, by amending
 * HeroInventory by baggage id and adjusting hero stats.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Proyecto26;
using UnityEngine.PlayerLoop;

public class ItemSlot : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
  /// <summary>
  /// Raised with a slot to open the popup for it and with null to close it.
  /// </summary>
  public delegate void InvPopupOpened(ItemSlot itemSlot);
  public static event InvPopupOpened OnInvPopupOpened;
  public delegate void ItemEquip(ItemSlot itemSlot);
  public static event ItemEquip OnItemEquip;
  public delegate void ItemSlotDragEndedDelegate(ItemSlot itemSlot, GameObject eqSlot);
  /// <summary>
  /// Bound by EquipmentCtrl.BindDragEndHandler; called when a drag is released on an equipment
  /// slot.
  /// </summary>
  public ItemSlotDragEndedDelegate itemSlotDragEndedCallback;
  public ItemSO item;
  public int baggageItemId { get; private set; }
  int quantity;
  public TextMeshProUGUI slotQuantity;
  public Image image;
  GameObject _eqSlot;
  const string HERO_EQ_SLOT_TAG = "EquipmentSlot";
  [SerializeField] GameObject _durabilityBarWrapper;
  [SerializeField] Image _durabilityBar;
  [SerializeField] TextMeshProUGUI _durabilityText;
  CanvasGroup _durabilityBarWrapperCanvasGroup;

  void Awake()
  {
    _durabilityBarWrapperCanvasGroup = _durabilityBarWrapper.GetComponent<CanvasGroup>();
    UIHelper.Hide(_durabilityBarWrapperCanvasGroup);
  }

  public virtual void OnPointerClick(PointerEventData eventData)
  {
    if (eventData.button == PointerEventData.InputButton.Left)
    {
      Debug.Log("Left-clicked Eq Item!");
      OnInvPopupOpened(this);
    }
    else
    {
      Debug.Log("Right-clicked Eq Item!");
      OnInvPopupOpened(null);
      if (item.GetType() == typeof(ConsumableSO))
      {
        UseItem();
      }
      if (item.GetType() == typeof(WeaponSO) || item.GetType() == typeof(ArmourSO))
      {
        EquipItem();
      }
    }
  }

  /// <summary>
  /// Clone shown under the pointer during a drag; created on press and destroyed on release.
  /// </summary>
  private ItemSlot _dragged;
  public void OnPointerDown(PointerEventData eventData)
  {
    if (item.GetType() != typeof(WeaponSO) && item.GetType() != typeof(ArmourSO))
    {
      return;
    }

    // Cloned onto the root canvas so it draws above the grid; quantity text is hidden and raycasts
    // are disabled so the pointer's raycast reaches the object beneath, which OnPointerUp reads.
    _dragged = Instantiate(this, GetComponentInParent<Canvas>().rootCanvas.transform);
    _dragged.transform.position = Mouse.current.position.ReadValue();
    _dragged.transform.Find("Quantity").gameObject.SetActive(false);
    _dragged.GetComponent<Image>().raycastTarget = false;
    _dragged.GetComponent<CanvasGroup>().blocksRaycasts = false;
  }

  public void OnDrag(PointerEventData eventData)
  {
    if (item.GetType() != typeof(WeaponSO) && item.GetType() != typeof(ArmourSO))
    {
      return;
    }
    _dragged.transform.position = Mouse.current.position.ReadValue();
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if (item.GetType() != typeof(WeaponSO) && item.GetType() != typeof(ArmourSO))
    {
      return;
    }
    RaycastResult castResult = eventData.pointerCurrentRaycast;
    // The null-conditional stops a release over nothing from throwing; only objects tagged
    // EquipmentSlot trigger the callback.
    if (castResult.gameObject?.tag == HERO_EQ_SLOT_TAG)
    {
      Debug.Log("dragEndedCallback.......");
      Debug.Log(this);
      Debug.Log(castResult.gameObject);
      itemSlotDragEndedCallback(this, castResult.gameObject);
    }
    // The clone is destroyed whether or not the drop landed on a slot; the original slot never
    // moves.
    Destroy(_dragged.gameObject);
  }

  /// <summary>
  /// heroItem is optional; when it is omitted the durability bar stays hidden.
  /// </summary>
  public void Initialize(int baggageItemId, int quantity, ItemSO itemSO, HeroItem heroItem = null)
  {
    loadItemData(itemSO);
    setQuantity(quantity);
    setBaggageItemId(baggageItemId);
    displayDurability(itemSO, heroItem);
  }

  void displayDurability(ItemSO itemSO, HeroItem heroItem)
  {
    int itemDurabilityMax = 0; // defualt. 0 means nondurable.
    WeaponSO weaponSO = itemSO as WeaponSO;
    if (weaponSO != null)
    {
      itemDurabilityMax = weaponSO.model.durabilityMax;
    }
    else
    {
      ArmourSO armourSO = itemSO as ArmourSO;
      if (armourSO != null)
      {
        itemDurabilityMax = armourSO.model.durabilityMax;
      }
      else
      {
        ToolSO toolSO = itemSO as ToolSO;
        if (toolSO != null)
        {
          itemDurabilityMax = toolSO.durability;
        }
      }
    }
    // The bar is hidden for nondurable items and when the current durability is unknown.
    if (itemDurabilityMax <= 0 || heroItem == null || heroItem.durability == null)
    {
      UIHelper.Hide(_durabilityBarWrapperCanvasGroup);
    }
    else
    {
      int itemDurability = (int)heroItem.durability;

      UIHelper.Show(_durabilityBarWrapperCanvasGroup);
      // Fill is the fraction remaining, e.g. durability 30 of max 120 gives 0.25 and the text
      // 30/120; the float cast keeps that from truncating to 0.
      _durabilityBar.fillAmount = (float)itemDurability / itemDurabilityMax;
      _durabilityText.text = itemDurability + "/" + itemDurabilityMax;
    }
  }

  void loadItemData(ItemSO item)
  {
    this.item = item;
    image.sprite = item.image;
  }

  void setQuantity(int qty)
  {
    this.quantity = qty;
    slotQuantity.text = qty.ToString();
  }
  public int GetQuantity()
  {
    return this.quantity;
  }

  void setBaggageItemId(int baggageItemId)
  {
    this.baggageItemId = baggageItemId;
  }


  /// <summary>
  /// Applies a negative delta through HeroInventory by baggage id, e.g. dropping 3 passes -3; this
  /// slot's own quantity field is not changed here.
  /// </summary>
  public void DecrementQuantity(int quantity)
  {
    HeroInventory.Instance.amendHeroInventoryByBaggageItemId(baggageItemId, -1 * quantity);
  }

  public void UseItem()
  {
    OnInvPopupOpened(null);
    HeroInventory.Instance.UseItem(item, this.baggageItemId);
  }

  public void EquipItem()
  {
    OnInvPopupOpened(null);
    Debug.Log("Equipping item...");
    OnItemEquip(this);
  }

  /// <summary>
  /// Matches the quantity modal callback: qty must be a boxed int, and the second argument is not
  /// read.
  /// </summary>
  public void DropItem(object qty, object dummy)
  {
    int quantity = (int)qty;
    Debug.Log("dropping " + this.item.guid + ", baggageItemId=" + this.baggageItemId + ", quantity: " + quantity);
    OnInvPopupOpened(null);

    RequestHelper requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/drop",
      Params = new Dictionary<string, string>()
      {
          { "baggage_item_id", baggageItemId.ToString() },
          { "quantity", quantity.ToString() },
      },
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);

      UseItemResponse response = UseItemResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        DecrementQuantity(quantity);
        // Drop lowers baggage_taken by the requested quantity, while SellItem and PutOnMarket use
        // the quantity the server returns.
        HeroStats.Instance.incrementNumericStat("baggage_taken", -1 * quantity);
      }
      else
      {
        Debug.Log("Not Dropped. Error: " + response.error_message);
      }
      RestClient.ClearDefaultParams();
    })
    .Catch(err => Debug.Log(err.Message));
  }

  public void SellItem(object qty, object dummy)
  {
    int quantity = (int)qty;
    Debug.Log("selling " + this.item.guid + ", baggageItemId=" + this.baggageItemId + ", quantity: " + quantity);
    OnInvPopupOpened(null);

    RequestHelper requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/sell",
      Params = new Dictionary<string, string>()
      {
          { "baggage_item_id", baggageItemId.ToString() },
          { "quantity", quantity.ToString() },
      },
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);

      SellItemResponse response = SellItemResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        DecrementQuantity(quantity);
        HeroStats.Instance.incrementNumericStat("baggage_taken", -1 * response.quantity);
        // Gold gained is taken from the server response.
        HeroStats.Instance.incrementNumericStat("gold", response.gold);
      }
      else
      {
        Debug.Log("Not Dropped. Error: " + response.error_message);
      }
      RestClient.ClearDefaultParams();
    })
    .Catch(err => Debug.Log(err.Message));
  }
  /// <summary>
  /// Raised after a successful listing with the server's hero_item_id, the item guid, the listed
  /// quantity and the price.
  /// </summary>
  public static PutItemOnMarket OnPutItemOnMarket;
  public delegate void PutItemOnMarket(int baggageItemId, string itemGuid, int quantity, int price);
  /// <summary>
  /// price is sent with ToString and cast back to int for the event, so it must arrive as a boxed
  /// int.
  /// </summary>
  public void PutOnMarket(object qty, object price)
  {
    int quantity = (int)qty;
    Debug.Log("putting on market " + this.item.guid + ", baggageItemId=" + this.baggageItemId + ", quantity: " + quantity);
    OnInvPopupOpened(null);

    RequestHelper requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/deal",
      Params = new Dictionary<string, string>()
      {
          { "baggage_item_id", baggageItemId.ToString() },
          { "quantity", quantity.ToString() },
          { "price", price.ToString() },
      },
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);

      PutMarketplaceResponse response = PutMarketplaceResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        DecrementQuantity(quantity);
        OnPutItemOnMarket?.Invoke(response.hero_item_id, this.item.guid, response.quantity, (int)price);
        HeroStats.Instance.incrementNumericStat("baggage_taken", -1 * response.quantity);
      }
      else
      {
        Debug.Log("Error: " + response.error_message);
      }
      RestClient.ClearDefaultParams();
    })
    .Catch(err => Debug.Log(err.Message));
  }
}
