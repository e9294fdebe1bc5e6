/*
 * Adds the inventory, quick-use belt, shop and fly-to-inventory effect to a UI canvas that
 * BuildMenus has already filled. It finds UIMenu, InventoryPanel and Equipment there by name, and
 * UIMenu/InventoryButton by path; if one is missing, Find returns null and the build throws at its
 * first use. Each prefab (item slot, inventory popup, put-on-market popup, quick-use slot, shop
 * slot) is made here, its parts are wired into its component through Make.Set, and it is handed to
 * the controller that owns it. The shop panel is also registered back on UIMenu.
 */
using Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The Shared scene's inventory: the inventory panel with its item slots, filters, popups and
    /// the equipment, the quick-use belt, the shop panel and the icon that flies to the inventory.
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildInventory(Transform ui)
        {
            UIMenu menu = ui.Find("UIMenu").GetComponent<UIMenu>();
            Transform panel = ui.Find("InventoryPanel");
            // The close button sits in a "Top Bar" child of the panel, the same layout the shop
            // bar uses below.
            Make.Button("CloseButton", Make.Ui("Top Bar", panel).transform, "x");
            Transform filters = Make.Ui("Filters", panel).transform;
            // Eight filter buttons in this order, each named and labelled by its filter; "All"
            // comes first and has no counterpart among the marketplace categories.
            foreach (string filter in new[] { "All", "Weapon", "Armour", "Consumable", "Tools", "Ores", "Precious", "Produce" })
                Make.Button(filter, filters, filter);
            GameObject items = Make.Ui("Items", panel);
            // The tag lets other code find the items wrapper without a reference; the same object
            // also goes to InventoryCtrl as itemsWrapper.
            items.tag = "InventoryItemsWrapper";
            // The equipment sits beside the items: an item dragged off its slot onto the items comes off.
            Transform equipment = ui.Find("Equipment");
            // SetParent with worldPositionStays false keeps the equipment's local layout, and the
            // next line then places it 300 units right of the panel's pivot.
            equipment.SetParent(panel, false);
            equipment.localPosition = new Vector3(300, 0, 0);

            // InventoryCtrl gets a fresh prefab for item slots and one for each popup, plus the
            // panel's own parts; canvas is the root canvas this method was given.
            Make.Set(panel.gameObject.AddComponent<InventoryCtrl>(), ("itemSlotPrefab", ItemSlotPrefab()),
                ("_invPopupPrefab", InventoryPopupPrefab()), ("_putOnMarketPopupPrefab", PutOnMarketPopupPrefab()),
                ("itemsWrapper", items), ("_equipmentCtrl", equipment.GetComponent<EquipmentCtrl>()), ("_UIMenu", menu),
                ("_inventoryCount", Make.Text("Count", panel)), ("canvas", ui.GetComponent<Canvas>()), ("filtersWrapper", filters));

            // The belt's slots exist before its controller, which collects them in Awake.
            GameObject belt = Make.Ui("QuickUseBelt", ui);
            // Eleven empty slots named Slot1 to Slot11; the numbering starts at 1, not 0.
            for (int i = 1; i <= 11; i++) Make.Ui("Slot" + i, belt.transform);
            // The belt's slot prefab uses its one Image as the slot's picture, with Quantity as a
            // child text.
            GameObject quickUseSlot = Make.Prefab("QuickUseSlot", typeof(RectTransform), typeof(Image), typeof(QuickUseSlot));
            Make.Set(quickUseSlot.GetComponent<QuickUseSlot>(),
                ("slotQuantity", Make.Text("Quantity", quickUseSlot.transform)), ("image", quickUseSlot.GetComponent<Image>()));
            Make.Set(belt.AddComponent<QuickUseBeltCtrl>(), ("quickUseSlotPrefab", quickUseSlot.GetComponent<QuickUseSlot>()));

            // The shop panel starts active: ShopCtrl hides it in Start, after the hero has found it by its tag.
            GameObject shop = Make.Ui("ShopPanel", ui, typeof(Image));
            shop.tag = "ShopUIWrapper";
            Transform shopBar = Make.Ui("Top Bar", shop.transform).transform;
            Make.Button("CloseButton", shopBar, "x");
            // Each ware is a button whose Image shows the item and whose child text shows its
            // price.
            GameObject shopItem = Make.Prefab("ShopItemSlot", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ShopItemSlot));
            Make.Set(shopItem.GetComponent<ShopItemSlot>(), ("text", Make.Text("Price", shopItem.transform)),
                ("image", shopItem.GetComponent<Image>()), ("itemButton", shopItem.GetComponent<Button>()));
            Make.Set(shop.AddComponent<ShopCtrl>(), ("_shopItemsWrapper", Make.Ui("Wares", shop.transform).transform),
                ("_title", Make.Text("Title", shopBar)), ("_shopItemSlotPrefab", shopItem.GetComponent<ShopItemSlot>()));
            // UIMenu also receives the shop panel, in addition to the ShopCtrl that sits on it.
            Make.Set(menu, ("_shopUIPanel", shop));

            // The effect's target is the Inventory button made by BuildMenus; Find returns null if
            // that path is missing, and the explicit cast throws if the object has no
            // RectTransform.
            Make.Set(Make.Ui("InventoryFlyFx", ui, typeof(InventoryFlyFxSpawner)).GetComponent<InventoryFlyFxSpawner>(),
                ("uiCanvas", ui.GetComponent<Canvas>()), ("inventoryTarget", (RectTransform)ui.Find("UIMenu/InventoryButton")));
        }

        /// <summary>An item's slot: its picture, quantity and durability bar.</summary>
        private static ItemSlot ItemSlotPrefab()
        {
            GameObject slot = Make.Prefab("ItemSlot", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(ItemSlot));
            // The durability bar has its own wrapper with a CanvasGroup; ItemSlot gets the
            // wrapper, the Bar image and the Text as three separate fields.
            GameObject durability = Make.Ui("Durability", slot.transform, typeof(CanvasGroup));
            return Make.Set(slot.GetComponent<ItemSlot>(), ("slotQuantity", Make.Text("Quantity", slot.transform)),
                ("image", slot.GetComponent<Image>()), ("_durabilityBarWrapper", durability),
                ("_durabilityBar", Make.Ui("Bar", durability.transform, typeof(Image)).GetComponent<Image>()),
                ("_durabilityText", Make.Text("Text", durability.transform)));
        }

        /// <summary>
        /// Builds the popup InventoryCtrl gets for one item: the item's name, a close button and
        /// five action buttons, each labelled with its action; every call makes a new prefab.
        /// </summary>
        private static InventoryPopup InventoryPopupPrefab()
        {
            GameObject popup = Make.Prefab("InventoryPopup", typeof(RectTransform), typeof(Image), typeof(InventoryPopup));
            return Make.Set(popup.GetComponent<InventoryPopup>(), ("_itemName", Make.Text("ItemName", popup.transform)),
                ("_closeButton", Make.Button("Close", popup.transform, "x")), ("_useButton", Make.Button("Use", popup.transform, "Use")),
                ("_equipButton", Make.Button("Equip", popup.transform, "Equip")), ("_dropButton", Make.Button("Drop", popup.transform, "Drop")),
                ("_sellButton", Make.Button("Sell", popup.transform, "Sell")),
                ("_putMarketButton", Make.Button("PutOnMarket", popup.transform, "Put on market")));
        }

        /// <summary>
        /// Builds the popup for listing an item on the market: price input, amount slider, the
        /// available and selected amounts, and the total with its label.
        /// </summary>
        private static PutOnMarketPopup PutOnMarketPopupPrefab()
        {
            GameObject popup = Make.Prefab("PutOnMarketPopup", typeof(RectTransform), typeof(Image), typeof(PutOnMarketPopup));
            // The Total label is created before Make.Set and found again below by name;
            // Transform.Find searches only direct children, which holds because the label is a
            // direct child of popup.
            Make.Text("TotalLabel", popup.transform, "Total:");
            // The amount slider starts with both ends at 1 in whole numbers, so it holds exactly 1
            // until its range is changed.
            return Make.Set(popup.GetComponent<PutOnMarketPopup>(), ("_itemName", Make.Text("ItemName", popup.transform)),
                ("_closeButton", Make.Button("Close", popup.transform, "x")),
                ("_putOnMarketButton", Make.Button("PutOnMarket", popup.transform, "Put on market")),
                ("_priceInput", Make.Input("Price", popup.transform)), ("_amountSlider", Range(Make.Slider("Amount", popup.transform), 1, 1, true)),
                ("_selectedAmount", Make.Text("SelectedAmount", popup.transform)), ("_availableAmount", Make.Text("AvailableAmount", popup.transform)),
                ("_totalPriceLabel", popup.transform.Find("TotalLabel").GetComponent<TextMeshProUGUI>()),
                ("_totalPrice", Make.Text("TotalPrice", popup.transform)));
        }
    }
}
