/*
 * Keeps the hero's equipped items in a single shared instance and fills them from the server's
 * hero equipment endpoint. Creating that instance starts the asynchronous request, so the slot
 * dictionary stays empty and the weapon stays null until the reply arrives. The reply sorts each
 * item into a body slot by its type id and records the weapon for the weapon type ids. It then
 * raises OnEquipmentUpdated so listeners can read the new state. Reloading or clearing swaps in a
 * fresh dictionary, so a reference that getHeroItems returned earlier keeps the old contents.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class HeroEquipment
{
    private static readonly HeroEquipment instance;
    /// <summary>
    /// Holds at most one item per slot; a two-handed weapon sits in both RightHand and LeftHand, so
    /// the same item object can appear twice.
    /// </summary>
    private Dictionary<EquipmentPlacement, HeroEquipmentItem> equipment = new Dictionary<EquipmentPlacement, HeroEquipmentItem>();
    /// <summary>
    /// Weapon definition looked up for the item in the hand slot; it is null after a load whose
    /// reply holds none of the weapon type ids.
    /// </summary>
    private WeaponSO _weaponUsed;

    public delegate void EquipmentUpdate();
    /// <summary>
    /// Static, so subscribers need no reference to the instance; it is raised after each load reply
    /// and after clearing.
    /// </summary>
    public static event EquipmentUpdate OnEquipmentUpdated;

    // Explicit static constructor to tell C# compiler
    // not to mark type as beforefieldinit
    static HeroEquipment()
    {
        // Runs once, on first use of the type, and through the private constructor sends the first
        // equipment request.
        instance = new HeroEquipment();
    }

    private HeroEquipment()
    {

        LoadHeroEquipment();
    }

    public static HeroEquipment Instance
    {
        get
        {
            return instance;
        }
    }

    private void LoadHeroEquipment()
    {
        Debug.Log("LoadHeroEquipment...");
        // The Then callback runs only when the request succeeds; no Catch is attached, so a failed
        // request fills nothing and raises no event.
        RestClient.Get(Globals.apiBasePath + "/hero/equipment").Then(res => {
            Debug.Log("load EQ: ");
            Debug.Log(res.Text);
            var response = JsonConvert.DeserializeObject<HeroEquipmentResponse>(res.Text);
            _weaponUsed = null;
            // Dictionary.Add throws if a slot is already taken, so this loop relies on starting
            // from an empty dictionary, as ReLoadHeroEquipment provides; a reply with two items
            // for one slot throws at the second one, leaving later items unsorted and the event
            // unraised.
            foreach (var item in response.data)
            {
                switch (item.type_id)
                {
                    case 18:
                        equipment.Add(EquipmentPlacement.RightHand, item);
                        // load the weapon into the hands:
                        _weaponUsed = (WeaponSO)WorldProps.Instance.getItemById(item.item_id);
                        break;
                    case 19:
                    case 20:
                    case 21:
                        // Two handed weapon:
                        equipment.Add(EquipmentPlacement.RightHand, item);
                        equipment.Add(EquipmentPlacement.LeftHand, item);
                        // The explicit cast gives null when the lookup returns null, and it throws
                        // when the lookup returns an item of another type; the same holds for type
                        // id 18 above.
                        _weaponUsed = (WeaponSO)WorldProps.Instance.getItemById(item.item_id);
                        break;
                    case 24:
                        equipment.Add(EquipmentPlacement.LeftHand, item);
                        break;
                    case 22:
                        equipment.Add(EquipmentPlacement.Head, item);
                        break;
                    case 23:
                        equipment.Add(EquipmentPlacement.Neck, item);
                        break;
                    case 25:
                        equipment.Add(EquipmentPlacement.Chest, item);
                        break;
                    case 26:
                        equipment.Add(EquipmentPlacement.Palms, item);
                        break;
                    case 27:
                        equipment.Add(EquipmentPlacement.Shins, item);
                        break;
                    case 28:
                        equipment.Add(EquipmentPlacement.Feet, item);
                        break;
                    case 33:
                        equipment.Add(EquipmentPlacement.LFinger, item);
                        break;
                    case 34:
                        equipment.Add(EquipmentPlacement.RFinger, item);
                        break;
                    case 35:
                        equipment.Add(EquipmentPlacement.LEar, item);
                        break;
                    case 36:
                        equipment.Add(EquipmentPlacement.REar, item);
                        break;
                    // Type ids not listed here fill no slot and are dropped without a log.
                    default:
                        break;
                }

            }

            PrintHeroEquipmentToConsole();
            OnEquipmentUpdated?.Invoke();
        });
    }

    public void PrintHeroEquipmentToConsole()
    {
        foreach (var (placement, equipmentItem) in equipment)
        {
        }
    }

    public void ReLoadHeroEquipment()
    {
        Debug.Log("RELOADING Equipment: ");
        // Replaced before the request, so items from the reply are not added on top of the
        // previous set.
        equipment = new Dictionary<EquipmentPlacement, HeroEquipmentItem>();
        LoadHeroEquipment();
    }

    public void ClearAllEquipment()
    {
        Debug.Log("CLEARING ALL Equipment: ");
        equipment = new Dictionary<EquipmentPlacement, HeroEquipmentItem>();
        // Raised without any request, so listeners see every slot empty, while the weapon field
        // keeps its previous value.
        OnEquipmentUpdated.Invoke();
    }

    public Dictionary<EquipmentPlacement, HeroEquipmentItem> getHeroItems()
    {
        // Returns the live dictionary, so changes made by callers alter the stored equipment.
        return equipment;
    }

    public WeaponSO GetWeaponUsed()
    {
        return _weaponUsed;
    }


}
