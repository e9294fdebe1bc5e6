using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SharedScene
    {
        /// <summary>
        /// The production panel: its lines, each with its ingredients, and the queue they are
        /// dragged onto, with its filled and empty slots.
        /// </summary>
        private static void BuildProduction(Transform ui)
        {
            // The panel starts active: ProductionCtrl hides it in Start, after the hero has found it by its tag.
            GameObject panel = Make.Ui("ProductionPanel", ui, typeof(Image));
            panel.tag = "ProductionUIWrapper";
            TopBar(panel.transform);
            // A line being dragged is copied four levels above its slot, onto the panel.
            Transform lines = Make.Ui("Lines", Make.Ui("Viewport", Make.Ui("LinesScroll", panel.transform).transform).transform).transform;
            GameObject queue = Make.Ui("Queue", panel.transform, typeof(Image), typeof(ProdQueue));
            queue.tag = "ProdQueue";

            GameObject ingredient = Make.Prefab("ProdLineIngredient", typeof(RectTransform), typeof(Image), typeof(ProdLineIngredient));
            Make.Set(ingredient.GetComponent<ProdLineIngredient>(), ("image", ingredient.GetComponent<Image>()),
                ("text", Make.Text("Quantity", ingredient.transform)));
            GameObject line = Make.Prefab("ProdLineSlot", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(ProdLineSlot));
            GameObject lineQuantity = Make.Ui("QuantityBg", line.transform, typeof(Image));
            Make.Set(line.GetComponent<ProdLineSlot>(), ("prodLineIngredientPrefab", ingredient.GetComponent<ProdLineIngredient>()),
                ("producedImage", line.GetComponent<Image>()), ("ingredient1Wrapper", Make.Ui("Ingredient1", line.transform).transform),
                ("ingredient2Wrapper", Make.Ui("Ingredient2", line.transform).transform),
                ("ingredient3Wrapper", Make.Ui("Ingredient3", line.transform).transform), ("reqLvl", Make.Text("ReqLvl", line.transform)),
                ("quantityBg", lineQuantity.GetComponent<Image>()), ("quantityText", Make.Text("Quantity", lineQuantity.transform)));

            // The slot is a button: its name and status sit in a child of their own, so they show beside its label.
            GameObject slot = Make.Prefab("ProdQueueSlot", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ProdQueueSlot));
            Transform info = Make.Ui("Info", slot.transform).transform;
            GameObject slotQuantity = Make.Ui("QuantityBg", slot.transform, typeof(Image));
            GameObject getNow = Make.Ui("GetNowWrapper", slot.transform, typeof(CanvasGroup));
            Button getNowButton = Make.Button("GetNow", getNow.transform, "");
            GameObject collect = Make.Ui("CollectWrapper", slot.transform, typeof(CanvasGroup));
            Make.Text("Text", collect.transform, "Collect");
            Make.Set(slot.GetComponent<ProdQueueSlot>(), ("producedImage", slot.GetComponent<Image>()),
                ("name", Make.Text("Name", info)), ("status", Make.Text("Status", info)),
                ("quantityBg", slotQuantity.GetComponent<Image>()), ("quantityText", Make.Text("Quantity", slotQuantity.transform)),
                ("getNowButton", getNowButton), ("getNowButtonText", getNowButton.GetComponentInChildren<TextMeshProUGUI>()),
                ("_getNowButtonWrapper", getNow), ("_collectTextWrapper", collect));
            Make.Set(queue.GetComponent<ProdQueue>(), ("_prodQueueSlotPrefab", slot.GetComponent<ProdQueueSlot>()),
                ("_prodQueueEmptySlotPrefab", Make.Prefab("EmptySlot", typeof(RectTransform), typeof(Image))));

            Make.Set(panel.AddComponent<ProductionCtrl>(), ("_prodLinesWrapper", lines),
                ("_title", panel.transform.Find("Top Bar/Title").GetComponent<TextMeshProUGUI>()), ("_prodLineSlotPrefab", line.GetComponent<ProdLineSlot>()), ("_prodQueue", queue.GetComponent<ProdQueue>()));
            Make.Set(ui.Find("UIMenu").GetComponent<UIMenu>(), ("_productionUIPanel", panel));
        }
    }
}
