/*
 * Builds the marketplace panel under the UI canvas: its scope dropdown, its category buttons, a
 * listing-slot prefab and a listing-popup prefab, all handed to MarketplaceCtrl. It then registers
 * the panel on UIMenu, which it finds by name, so BuildMenus must already have run on the same
 * canvas. Each prefab's parts are created as its children and wired through Make.Set under their
 * field names.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The Shared scene's marketplace: its panel with the category buttons and the scope dropdown,
    /// the listings' slots and the popup of one listing.
    /// </summary>
    public static partial class SharedScene
    {
        private static void BuildMarketplace(Transform ui)
        {
            // The panel starts active: MarketplaceCtrl hides it in Start, after the hero has found it by its tag.
            GameObject panel = Make.Ui("MarketplacePanel", ui, typeof(Image));
            panel.tag = "MarketplaceUIPanel";
            Transform bar = Make.Ui("Top Bar", panel.transform).transform;
            Make.Text("Title", bar, "Marketplace");
            Make.Button("CloseButton", bar, "x");
            // The scope dropdown sits among the category buttons, in the order of MarketplaceScope.
            Transform categories = Make.Ui("Categories", panel.transform).transform;
            // The dropdown is created empty; the three scope options get indexes 0, 1 and 2 in the
            // order they are added.
            TMP_Dropdown scope = Make.Ui("Dropdown", categories, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
            foreach (string option in new[] { "All", "Selling", "To buy" }) scope.options.Add(new TMP_Dropdown.OptionData(option));
            // Seven categories with no "All" entry, unlike the inventory filters; each button is
            // named and labelled by its category.
            foreach (string category in new[] { "Weapon", "Armour", "Consumable", "Tools", "Ores", "Precious", "Produce" })
                Make.Button(category, categories, category);

            // The slot's own Image is the item picture, and a child Background image is passed
            // separately as slotButtonImage.
            GameObject slot = Make.Prefab("MarketItemSlot", typeof(RectTransform), typeof(Image), typeof(MarketItemSlot));
            Make.Set(slot.GetComponent<MarketItemSlot>(), ("slotQuantity", Make.Text("Quantity", slot.transform)),
                ("slotPrice", Make.Text("Price", slot.transform)), ("image", slot.GetComponent<Image>()),
                ("slotButtonImage", Make.Ui("Background", slot.transform, typeof(Image)).GetComponent<Image>()));

            // Buy and Withdraw both sit on the one popup; its amount slider starts fixed at 1,
            // like the put-on-market slider.
            GameObject popup = Make.Prefab("MarketPopup", typeof(RectTransform), typeof(Image), typeof(MarketPopup));
            Make.Set(popup.GetComponent<MarketPopup>(), ("_itemName", Make.Text("ItemName", popup.transform)),
                ("_quantity", Make.Text("Quantity", popup.transform)), ("_priceText", Make.Text("Price", popup.transform)),
                ("_closeButton", Make.Button("Close", popup.transform, "x")), ("_buyButton", Make.Button("Buy", popup.transform, "Buy")),
                ("_revokeButton", Make.Button("Withdraw", popup.transform, "Withdraw")),
                ("_amountSlider", Range(Make.Slider("Amount", popup.transform), 1, 1, true)),
                ("_selectedAmount", Make.Text("SelectedAmount", popup.transform)),
                ("_totalPriceLabel", Make.Text("TotalLabel", popup.transform, "Total:")), ("_totalPrice", Make.Text("TotalPrice", popup.transform)));

            // itemsWrapper is passed as a GameObject and filtersWrapper as a Transform; the
            // dropdown is the same one filled with scope options above.
            Make.Set(panel.AddComponent<MarketplaceCtrl>(), ("marketItemSlotPrefab", slot.GetComponent<MarketItemSlot>()),
                ("marketPopupPrefab", popup.GetComponent<MarketPopup>()), ("itemsWrapper", Make.Ui("Listings", panel.transform)),
                ("filtersWrapper", categories), ("chooseCatergoryText", Make.Text("ChooseCategory", panel.transform, "Choose a category")),
                ("dropdown", scope));
            // Find returns null if no UIMenu child exists, and GetComponent then throws.
            Make.Set(ui.Find("UIMenu").GetComponent<UIMenu>(), ("_marketplaceUIPanel", panel));
        }
    }
}
