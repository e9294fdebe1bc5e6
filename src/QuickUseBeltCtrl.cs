using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Fills up to 11 child slots with consumables from the hero inventory and rebuilds them whenever
/// the inventory updates.
/// </summary>
public class QuickUseBeltCtrl : MonoBehaviour
{
    /// <summary>
    /// More than 11 children makes Awake throw IndexOutOfRangeException; fewer leave null entries.
    /// </summary>
    private Transform[] _slots = new Transform[11];
    [SerializeField]
    private QuickUseSlot quickUseSlotPrefab;

    
    private ItemSO[] items;

    private Dictionary<int, HeroItem> _heroItems;

    private WorldProps worldProps;
    private HeroInventory heroInventory;

    void Awake()
    {
        // Get all the children of the quick use bar
        int index = 0;
        foreach (Transform child in transform)
        {
            _slots[index] = child;
            index++;
        }   
    }

    void Start()
    {
        worldProps = WorldProps.Instance;
        heroInventory = HeroInventory.Instance;
        _heroItems = heroInventory.getHeroItems();
        PopulateBar();
    }

    private void OnEnable()
    {
        HeroInventory.OnInventoryUpdated += RePopulateBar;
    }
    
    private void OnDisable()
    {
        HeroInventory.OnInventoryUpdated -= RePopulateBar;
    }

    public void RePopulateBar()
    {
        _heroItems = heroInventory.getHeroItems();
        // Clearing first keeps new slot instances from stacking on old ones.
        ClearBar(); // Clear the bar first
        PopulateBar();

    }

    /// <summary>
    /// Stops at the first empty slot, which relies on PopulateBar filling slots contiguously from
    /// index 0.
    /// </summary>
    private void ClearBar()
    {
        // Loop through all slots
        foreach (Transform child in _slots)
        {
            // Stop at the first empty slot
            if (child.childCount <= 0)
            {
                break;
            }
            // Destroy every child in the slot: Destroy waits for the end of the frame, so a fill
            // earlier in this frame has put its own beside the old one.
            foreach (Transform quickUseSlot in child)
            {
                Destroy(quickUseSlot.gameObject);
            }
        }
    }

    public void PopulateBar()
    {
        int index = 0;
        foreach (var heroItem in _heroItems)
        {
            ItemSO item = worldProps.getItemById(heroItem.Value.item_id);
            if (item == null)
            {
                // An unknown item_id is skipped; later items are still shown.
                continue;
            }
            // Requires an exact type match, so subclasses of ConsumableSO are skipped.
            if (item.GetType() == typeof(ConsumableSO))
            {
                PopulateQuickUseSlot(index, heroItem, item);
                index++;
                // 11 matches the size of _slots.
                if (index == 11)
                {
                    return;
                }
            }
            
        }
    }

    public void PopulateQuickUseSlot(int index, KeyValuePair<int, HeroItem> heroItem, ItemSO itemSO)
    {
        QuickUseSlot quickUseSlot = Instantiate(quickUseSlotPrefab, _slots[index]);
        quickUseSlot.setQuantity(heroItem.Value.quantity);
        // The inventory dictionary key is passed as the baggage id.
        quickUseSlot.setBaggageItemId(heroItem.Key);
        quickUseSlot.loadItemData(itemSO);
    }
    
}
