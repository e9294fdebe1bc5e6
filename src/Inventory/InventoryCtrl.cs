/*
 * Builds and maintains the hero's inventory grid. Start caches the WorldProps and HeroInventory
 * singletons, wires the close and filter buttons, creates one ItemSlot per owned item, and creates
 * both popups hidden. The grid is rebuilt by destroying every slot and recreating them whenever
 * the hero inventory changes or a filter is picked, with selectedType limiting slots to one
 * item-asset type. Clicking a slot opens either the market popup or the normal popup at the mouse,
 * and both popups are hidden on close, on disable, or when the canvas group stops being visible.
 */
using DatabaseSystem.ScriptableObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Inventory
{
    public class InventoryCtrl : MonoBehaviour
    {
        [SerializeField]
        private ItemSlot itemSlotPrefab;
        [SerializeField]
        private InventoryPopup _invPopupPrefab;
        [SerializeField]
        private PutOnMarketPopup _putOnMarketPopupPrefab;
        [SerializeField]
        private GameObject itemsWrapper;
        [SerializeField]
        private EquipmentCtrl _equipmentCtrl;
        [SerializeField]
        private UIMenu _UIMenu;
        [SerializeField]
        private TextMeshProUGUI _inventoryCount;
        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private Transform filtersWrapper;  // Assign the filter buttons in the Inspector

        /// <summary>
        /// Null means no filter, so every item is shown; matching compares exact runtime types, so
        /// a subclass of the chosen type is excluded.
        /// </summary>
        private Type selectedType = null;  // Track the currently selected filter
        private InventoryFilterButton selectedButton = null;  // Track the currently selected button

        private ItemSO[] items;
        /// <summary>
        /// Keyed by an int that is passed unchanged to each slot as its first Initialize argument;
        /// replaced from HeroInventory on every repopulate.
        /// </summary>
        private Dictionary<int, HeroItem> heroItems;
        private WorldProps worldProps;
        private HeroInventory heroInventory;
        private InventoryPopup _invPopup;
        private PutOnMarketPopup _putOnMarketPopup;
        private CanvasGroup _canvasGroup;
        private bool _wasVisible;


        private void Start()
        {
            worldProps = WorldProps.Instance;
            heroInventory = HeroInventory.Instance;

            items = worldProps.getAllItems();
            heroItems = heroInventory.getHeroItems();
            // The button is found by hierarchy path, so renaming Top Bar or CloseButton makes Find
            // return null and this line throw.
            transform.Find("Top Bar/CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(closeButtonClicked);

            // Filters are wired before the first populate; selectedType is still null here, so all
            // items show initially.
            initializeFilterButtons();

            PopulateInventory();

            // Popups are parented to this object and start hidden; invPopupOpen later activates
            // one and moves both to the mouse.
            _invPopup = Instantiate(_invPopupPrefab, transform);
            _invPopup.gameObject.SetActive(false);
            _putOnMarketPopup = Instantiate(_putOnMarketPopupPrefab, transform);
            _putOnMarketPopup.gameObject.SetActive(false);
            // When no CanvasGroup is found, LateUpdate skips its visibility check entirely.
            _canvasGroup = GetComponentInParent<CanvasGroup>();
        }

        /// <summary>
        /// Child names must exactly match a mapping key such as "All" or "Ores"; a child with no
        /// match gets no filter component and does nothing as a filter.
        /// </summary>
        private void initializeFilterButtons()
        {
            // Dictionary to map button names to their associated types
            var filterMapping = new Dictionary<string, Type>
            {
                { "All", null },  // "All" button shows all items
                { "Weapon", typeof(WeaponSO) },
                { "Armour", typeof(ArmourSO) },
                { "Consumable", typeof(ConsumableSO) },
                { "Tools", typeof(ToolSO) },
                { "Ores", typeof(RegularOreSO) },
                { "Precious", typeof(PreciousOreSO) },
                { "Produce", typeof(ProduceSO) }
            };

            // Iterate over each child of the filters wrapper (buttons)
            foreach (Transform button in filtersWrapper)
            {
                // Get the name of the button and check if it's in the filter mapping
                if (filterMapping.TryGetValue(button.name, out Type filterType))
                {
                    // Attach the InventoryFilterButton component
                    var filterButtonComponent = button.gameObject.AddComponent<InventoryFilterButton>();
                    // Initialize relies on the Button cached in the new component's Awake, which
                    // Unity runs during AddComponent when the object is active.
                    filterButtonComponent.Initialize(filterType, OnFilterButtonClick);  // Pass the callback
                }
            }
        }

        /// <summary>
        /// Clicking the already selected button deselects and reselects it, then rebuilds with the
        /// same filter.
        /// </summary>
        private void OnFilterButtonClick(Type filterType, InventoryFilterButton button)
        {
            selectedType = filterType;  // Set the selected filter type

            // Debug the selected filter type
            Debug.Log("Selected filter type: " + (selectedType?.Name ?? "All"));

            // Deselect the previously selected button
            if (selectedButton != null)
            {
                selectedButton.SetSelected(false);
            }

            // Set the newly selected button as selected
            selectedButton = button;
            selectedButton.SetSelected(true);

            RePopulateInventory();  // Re-populate the inventory based on the selected filter
        }

        private void closeButtonClicked()
        {
            Debug.Log("closeButtonClicked");
            // Hides both popups first, then hands closing over to the UI menu's inventory toggle.
            _invPopup.gameObject.SetActive(false);
            _putOnMarketPopup.gameObject.SetActive(false);
            _UIMenu.InventoryButtonClicked();
        }

        private void OnEnable()
        {
            // While disabled, inventory changes do not rebuild the grid; OnDisable removes exactly
            // these handlers, so repeated enabling does not stack them.
            HeroInventory.OnInventoryUpdated += RePopulateInventory;
            HeroStats.OnHeroDataUpdated += updateInventoryCount;
            ItemSlot.OnInvPopupOpened += invPopupOpen;
        }

        private void OnDisable()
        {
            HeroInventory.OnInventoryUpdated -= RePopulateInventory;
            HeroStats.OnHeroDataUpdated -= updateInventoryCount;
            ItemSlot.OnInvPopupOpened -= invPopupOpen;
            _invPopup.gameObject.SetActive(false);
            _putOnMarketPopup.gameObject.SetActive(false);
        }

        // Hide popups when inventory is no longer interactable
        private void LateUpdate()
        {
            if (_canvasGroup != null)
            {
                // Both conditions must hold: a group at alpha 0.5 that is not interactable counts
                // as hidden.
                bool isVisibleNow = _canvasGroup.interactable && _canvasGroup.alpha > 0f;

                // Inventory frame has just become invisible – hide the popups.
                if (_wasVisible && !isVisibleNow)
                {
                    _invPopup.gameObject.SetActive(false);
                    _putOnMarketPopup.gameObject.SetActive(false);
                }

                // Storing the last state makes the check fire once, on the visible-to-hidden
                // transition, not every frame.
                _wasVisible = isVisibleNow;
            }
        }

        /// <summary>
        /// Fetches a fresh dictionary before rebuilding, so slots reflect the current HeroInventory
        /// contents under the active filter.
        /// </summary>
        public void RePopulateInventory()
        {
            heroItems = heroInventory.getHeroItems();
            // Destroy is deferred to the end of the frame, so old slots still sit under
            // itemsWrapper while the new ones are added.
            ClearInventory();
            PopulateInventory();
        }

        /// <summary>
        /// Uses the cached heroItems without refreshing or clearing; calling it alone adds a second
        /// set of slots beside the existing ones.
        /// </summary>
        public void PopulateInventory()
        {
            foreach (var item in heroItems)
            {
                PopulateInventorySlot(item);
            }
        }

        /// <summary>
        /// Both popups are hidden first, so at most one is shown; a null slot just closes them.
        /// </summary>
        private void invPopupOpen(ItemSlot itemSlot)
        {
            _invPopup.gameObject.SetActive(false);
            _putOnMarketPopup.gameObject.SetActive(false);

            if (itemSlot == null)
            {
                return;
            }

            // Open popup based on playerState in marketplace or free
            if (HeroStats.Instance.GetHeroIsInMarketplace())
            {
                Debug.Log("opening _putOnMarketPopup from InvCtrl for item: " + itemSlot.item.name);
                _putOnMarketPopup.gameObject.SetActive(true);
                _putOnMarketPopup.SetItemSlot(itemSlot);
            }
            else
            {
                Debug.Log("opening _invPopup from InvCtrl for item: " + itemSlot.item.name);
                _invPopup.gameObject.SetActive(true);
                _invPopup.SetItemSlot(itemSlot);
            }
            // Both popups are moved to the cursor, whether or not they were activated.
            _invPopup.transform.position = getWorldPoint();
            _putOnMarketPopup.transform.position = getWorldPoint();
        }

        /// <summary>
        /// Converts the mouse's screen position into a local point on the canvas rect using the
        /// canvas's world camera, then back into world space for a popup's transform.position.
        /// </summary>
        Vector3 getWorldPoint()
        {
            Vector3 mousePos = Mouse.current.position.ReadValue();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, mousePos, canvas.worldCamera, out var mouseCanvasPos);
            return canvas.transform.TransformPoint(mouseCanvasPos);
        }

        private void updateInventoryCount()
        {
            // The text comes whole from HeroStats and is refreshed only on its hero-data event,
            // not on grid rebuilds.
            _inventoryCount.text = HeroStats.Instance.printInventoryCount();
        }

        private void ClearInventory()
        {
            foreach (Transform child in itemsWrapper.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Looks up the item asset by item_id; unknown ids and items failing the filter produce no
        /// slot.
        /// </summary>
        public void PopulateInventorySlot(KeyValuePair<int, HeroItem> heroItem)
        {
            ItemSO currentItem = worldProps.getItemById(heroItem.Value.item_id);

            // Skip the item if it doesn't match the selected type filter
            if (currentItem == null) { return; }
            // With the Ores filter active, an asset whose type is a subclass of RegularOreSO is
            // still skipped, because the types are compared exactly.
            if (selectedType != null && currentItem.GetType() != selectedType)
            {
                return;
            }

            ItemSlot currentItemSlot = Instantiate(itemSlotPrefab, itemsWrapper.transform);
            // Each newly created slot gets its own drag-end binding, so slots rebuilt by a
            // repopulate are bound again.
            _equipmentCtrl.BindDragEndHandler(currentItemSlot, currentItem);
            // Quantity comes from the hero item, while the ItemSO supplies display data.
            currentItemSlot.Initialize(heroItem.Key, heroItem.Value.quantity, currentItem, heroItem.Value);
        }
    }
}
