/*
 * Drives the hero's equipment panel. It maps weapon and armour items to eight inspector-assigned
 * slot objects, fills those slots from the hero's current equipment, and sends equip and
 * unequip-all requests to the server. While enabled, it listens for equipment updates, which clear
 * every child EquipmentItem and fill them again from HeroEquipment. It also listens for equip
 * events from inventory slots. An equip passes from ItemSlot to EquipItem or to a drag-end
 * callback, then through getEqSlot to find the target, then to dressUpItem, which posts to the API
 * and, on success, fills the slot and reloads inventory, equipment and stats.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentCtrl : MonoBehaviour
{
  /// <summary>
  /// Slot objects set in the inspector; getEqSlot returns one of these per placement, so each must
  /// be assigned for its placement to resolve.
  /// </summary>
  [SerializeField] GameObject eqSlotRightHand;
  [SerializeField] GameObject eqSlotLeftHand;
  [SerializeField] GameObject eqSlotChest;
  [SerializeField] GameObject eqSlotHead;
  [SerializeField] GameObject eqSlotShoulders;
  [SerializeField] GameObject eqSlotShins;
  [SerializeField] GameObject eqSlotFeet;
  [SerializeField] GameObject eqSlotPalms;
  /// <summary>
  /// Singletons cached in Awake and read by PopulateEquipment and PopulateEquipmentSlot; Unity runs
  /// Awake before OnEnable, so the first repopulate can use them.
  /// </summary>
  WorldProps worldProps;
  HeroEquipment heroEquipment;
  void Awake()
  {
    worldProps = WorldProps.Instance;
    heroEquipment = HeroEquipment.Instance;
  }

  void Start()
  {
  }

  /// <summary>
  /// Every listed weapon type maps to the right-hand slot; a type not listed leaves placement null,
  /// so getEqSlot returns null and the weapon counts as not equippable.
  /// </summary>
  GameObject getWeaponSlot(WeaponSO weapon)
  {
    EquipmentPlacement? placement = null;
    switch (weapon.GetItemType())
    {
      case WeaponType.one_handed:
        placement = EquipmentPlacement.RightHand;
        break;
      case WeaponType.two_handed:
        placement = EquipmentPlacement.RightHand;
        break;
      case WeaponType.range:
        placement = EquipmentPlacement.RightHand;
        break;
      case WeaponType.wands:
        placement = EquipmentPlacement.RightHand;
        break;
    }
    return getEqSlot(placement);
  }
  /// <summary>
  /// Maps each armour type to its body slot, e.g. helmet gives Head and gloves gives Palms; an
  /// unlisted type yields null.
  /// </summary>
  GameObject getArmourSlot(ArmourSO armour)
  {
    EquipmentPlacement? placement = null;
    switch (armour.GetItemType())
    {
      case ArmourType.breastplate:
        placement = EquipmentPlacement.Chest;
        break;
      case ArmourType.helmet:
        placement = EquipmentPlacement.Head;
        break;
      case ArmourType.bracers:
        placement = EquipmentPlacement.Shoulders;
        break;
      case ArmourType.greaves:
        placement = EquipmentPlacement.Shins;
        break;
      case ArmourType.boots:
        placement = EquipmentPlacement.Feet;
        break;
      case ArmourType.gloves:
        placement = EquipmentPlacement.Palms;
        break;

    }
    return getEqSlot(placement);
  }
  [CanBeNull]
  public GameObject getEqSlot(EquipmentPlacement? placement)
  {
    // Null means no slot was found for the item type; callers treat a null result as "do not
    // equip".
    if (placement == null)
    {
      return null;
    }
    switch (placement)
    {
      case EquipmentPlacement.RightHand:
        return eqSlotRightHand.gameObject;
      case EquipmentPlacement.LeftHand:
        return eqSlotLeftHand.gameObject;
      case EquipmentPlacement.Chest:
        return eqSlotChest.gameObject;
      case EquipmentPlacement.Head:
        return eqSlotHead.gameObject;
      case EquipmentPlacement.Shoulders:
        return eqSlotShoulders.gameObject;
      case EquipmentPlacement.Shins:
        return eqSlotShins.gameObject;
      case EquipmentPlacement.Feet:
        return eqSlotFeet.gameObject;
      case EquipmentPlacement.Palms:
        return eqSlotPalms.gameObject;
      // Any placement without its own case falls back to the right-hand slot.
      default:
        return eqSlotRightHand.gameObject;
    }
  }
  /// <summary>
  /// Subscribes before repopulating so the panel shows current equipment as soon as it is enabled;
  /// OnDisable removes the same handlers from these static events.
  /// </summary>
  void OnEnable()
  {
    HeroEquipment.OnEquipmentUpdated += RePopulateEquipment;
    ItemSlot.OnItemEquip += EquipItem;
    RePopulateEquipment();
  }
  void OnDisable()
  {
    HeroEquipment.OnEquipmentUpdated -= RePopulateEquipment;
    ItemSlot.OnItemEquip -= EquipItem;
  }
  public void RePopulateEquipment()
  {
    // Clearing first leaves a slot empty when its placement is no longer among the hero's items,
    // instead of keeping an old sprite.
    ClearEquipment();
    PopulateEquipment();
  }
  void ClearEquipment()
  {
    // The default GetComponentsInChildren overload skips inactive objects, so only active
    // EquipmentItem children are reset.
    foreach (EquipmentItem slot in GetComponentsInChildren<EquipmentItem>())
      slot.ResetSlot();
  }
  public void PopulateEquipment()
  {
    foreach (KeyValuePair<EquipmentPlacement, HeroEquipmentItem> entry in heroEquipment.getHeroItems())
    {
      PopulateEquipmentSlot(entry);
    }
  }
  public void PopulateEquipmentSlot(KeyValuePair<EquipmentPlacement, HeroEquipmentItem> heroItem)
  {
    // An item_id unknown to WorldProps gives null and that placement stays empty.
    ItemSO itemSO = worldProps.getItemById(heroItem.Value.item_id);
    if (itemSO != null)
    {
      // The child is found by the placement's enum name, e.g. Chest looks for a direct child named
      // Chest, so child names must match the enum members.
      transform.Find(heroItem.Key.ToString()).GetComponent<EquipmentItem>().Initialize(itemSO, heroItem.Value.hero_item_id);
    }
  }
  /// <summary>
  /// Binds the slot's drag-end callback to dressUpItem only for items that resolve to a slot, so
  /// the equip request targets whichever equipment slot the pointer is released over.
  /// </summary>
  public void BindDragEndHandler(ItemSlot itemSlot, ItemSO itemSO)
  {
    if (getEqSlot(itemSO) != null)
    {
      itemSlot.itemSlotDragEndedCallback = dressUpItem;
    }
  }
  GameObject getEqSlot(ItemSO itemSO)
  {
    System.Type itemSOType = itemSO.GetType();
    // Exact type comparison: subclasses of WeaponSO or ArmourSO are not matched and get null.
    if (itemSOType != typeof(WeaponSO) && itemSOType != typeof(ArmourSO))
    {
      return null;
    }
    GameObject eqSlot = null;
    if (itemSOType.ToString() == "WeaponSO")
    {
      eqSlot = getWeaponSlot((WeaponSO)itemSO);
    }
    else if (itemSOType.ToString() == "ArmourSO")
    {
      eqSlot = getArmourSlot((ArmourSO)itemSO);
    }
    return eqSlot;
  }
  void EquipItem(ItemSlot itemSlot)
  {
    GameObject eqSlot = getEqSlot(itemSlot.item);
    if (eqSlot == null)
    {
      Debug.Log("Not an EQ, not equipping...");
      return;
    }
    Debug.Log("Equipping: " + itemSlot.item.name);
    dressUpItem(itemSlot, eqSlot);
  }
  /// <summary>
  /// The slot drawn is the eqSlot argument: for a drag it is the object under the pointer, for
  /// EquipItem it is the slot mapped from the item type.
  /// </summary>
  private void dressUpItem(ItemSlot itemSlot, GameObject eqSlot)
  {
    Debug.Log("equipping: " + itemSlot.item.name + " to..." + eqSlot.name);
    Debug.Log("baggageItemId: " + itemSlot.baggageItemId);
    // State 1 asks the equip endpoint to put this baggage item on; the slot UI changes only after
    // the server reports success.
    RequestHelper requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/equipHero",
      Params = new Dictionary<string, string>()
      {
          { "baggage_item_id", itemSlot.baggageItemId.ToString() },
          { "state", "1" }
      },
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);

      SimpleAPIResponse response = SimpleAPIResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        Debug.Log("Dressed Up Successfully!");
        eqSlot.GetComponent<EquipmentItem>().Initialize(itemSlot.item, itemSlot.baggageItemId);

        // Reloading inventory, equipment and stats keeps every view in line with the server after
        // the change.
        HeroInventory.Instance.ReLoadHeroInventory();
        HeroEquipment.Instance.ReLoadHeroEquipment();
        HeroStats.Instance.RefreshFromAPI();
      }
      else
      {
        Debug.Log("Not Dressed Up. Error: " + response.error_message);
      }
      // Default request params are cleared after each response, whether or not the equip
      // succeeded.
      RestClient.ClearDefaultParams();
    })
    .Catch(err => Debug.Log(err.Message));
  }

  /// <summary>
  /// Unequips everything in one request; on success equipment is cleared locally instead of being
  /// reloaded, while inventory and stats are fetched again.
  /// </summary>
  public void UndressAll()
  {
    Debug.Log("UndressAll....");
    var requestOptions = new RequestHelper
    {
      Uri = Globals.apiBasePath + "/baggage/unEquipHeroAll",
      EnableDebug = true
    };
    RestClient.Post(requestOptions).Then(res =>
    {
      Debug.Log(res.Text);
      SimpleAPIResponse response = SimpleAPIResponse.CreateFromJSON(res.Text);
      if (response.success)
      {
        Debug.Log("UnDressed All Successfully!");
        HeroInventory.Instance.ReLoadHeroInventory();
        HeroEquipment.Instance.ClearAllEquipment();
        HeroStats.Instance.RefreshFromAPI();
      }
      else
      {
        Debug.Log("Could Not UnDress All. Error: " + response.error_message);
      }
      RestClient.ClearDefaultParams();
    })
    .Catch(err => Debug.Log(err.Message));
  }
}
