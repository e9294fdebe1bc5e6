/*
 * One slot on the hero's equipment panel. It shows the equipped item's sprite and lets the player
 * drag that item onto the inventory panel to unequip it. Initialize and ResetSlot switch it
 * between filled and empty, and every pointer handler returns early while it is empty. A press
 * turns off raycast blocking for the drag. A release over the inventory panel, while that panel
 * blocks raycasts, posts an unequip request; otherwise blocking is restored. On release, the icon
 * snaps back to where it was pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Proyecto26;

public class EquipmentItem : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
  private Vector2 _initialPosition;
  private Image _image;
  private CanvasGroup _canvasGroup;
  private ItemSO _itemSO;
  /// <summary>
  /// Tag used to find the inventory panel that drops are tested against.
  /// </summary>
  private const string INVENTORY_ITEMS_WRAPPER = "InventoryItemsWrapper";
  RectTransform _inventoryPanelRect;
  CanvasGroup _inventoryCanvasGroup;
  /// <summary>
  /// Null while the slot is empty; set to the server's baggage item id when filled.
  /// </summary>
  public int? baggageItemId { get; private set; }
  private void Awake()
  {
    _image = GetComponent<Image>();
    _canvasGroup = GetComponent<CanvasGroup>();
  }

  public void Initialize(ItemSO itemSO, int baggageItemId)
  {
    _itemSO = itemSO;
    _image.sprite = itemSO.image;
    // Full alpha shows the sprite; ResetSlot sets alpha 0 to hide the empty image.
    _image.color = new Color(1f, 1f, 1f, 1f);
    this.baggageItemId = baggageItemId;
  }

  public virtual void OnPointerClick(PointerEventData eventData)
  {
    if (_itemSO == null)
    {
      return;
    }

    Debug.Log("this is " + _itemSO.name);
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if (_itemSO == null)
    {
      return;
    }

    _initialPosition = transform.position;
    blockRaycasts(false);
  }

  public void OnDrag(PointerEventData eventData)
  {
    if (_itemSO == null)
    {
      return;
    }

    transform.position = Mouse.current.position.ReadValue();
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if (_itemSO == null)
    {
      return;
    }

    // The panel and its outermost parent CanvasGroup are found on first release and cached;
    // GetComponentsInParent lists from the object upward, so the last entry is the outermost
    // group.
    if (_inventoryPanelRect == null)
    {
      GameObject inventoryPanel = GameObject.FindGameObjectWithTag(INVENTORY_ITEMS_WRAPPER);
      _inventoryPanelRect = inventoryPanel?.GetComponent<RectTransform>();

      CanvasGroup[] inventoryPanelParentCanvasGroups = _inventoryPanelRect?.GetComponentsInParent<CanvasGroup>();
      _inventoryCanvasGroup = inventoryPanelParentCanvasGroups != null && inventoryPanelParentCanvasGroups.Length > 0
        ? inventoryPanelParentCanvasGroups[inventoryPanelParentCanvasGroups.Length - 1]
        : null;
    }

    // Unequips only if that group blocks raycasts and the release point is inside the panel rect;
    // if no panel was found, the null check makes the test false.
    if (_inventoryCanvasGroup?.blocksRaycasts == true && RectTransformUtility.RectangleContainsScreenPoint(_inventoryPanelRect, eventData.position, eventData.pressEventCamera))
    {
      // Raycast blocking stays off while the request is pending; every response path turns it back
      // on.
      unDressItemAPIRequest();
    }
    else
    {
      blockRaycasts(true);
    }

    transform.position = _initialPosition;
  }

  public void ResetSlot()
  {
    _itemSO = null;
    baggageItemId = null;
    _image.sprite = null;
    _image.color = new Color(1f, 1f, 1f, 0f);
  }

  void blockRaycasts(bool yes)
  {
    _image.raycastTarget = yes;
    _canvasGroup.blocksRaycasts = yes;
  }

  void unDressItemAPIRequest()
  {
    // Same endpoint as equipping, with state 0 to unequip this slot's baggage item.
    RequestHelper requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/equipHero",
      Params = new Dictionary<string, string>()
      {
          { "baggage_item_id", baggageItemId.ToString() },
          { "state", "0" }
      },
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);

      SimpleAPIResponse response = SimpleAPIResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        Debug.Log("UnDressed Successfully!");
        ResetSlot();
        blockRaycasts(true);
        HeroInventory.Instance.ReLoadHeroInventory();
        HeroEquipment.Instance.ReLoadHeroEquipment();
        HeroStats.Instance.RefreshFromAPI();
      }
      else
      {
        Debug.Log("Not UnDressed. Error: " + response.error_message);
        blockRaycasts(true);
      }
      RestClient.ClearDefaultParams();
    })
    .Catch(err =>
    {
      Debug.Log(err.Message);
      blockRaycasts(true);
    });
  }
}
