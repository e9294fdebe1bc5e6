/*
 * Shows one ingredient as its sprite and "have / need". It returns whether the hero's inventory
 * covers the need, turning the text blue only then. Example: holding 3 of 5 shows "3 / 5", returns
 * false and leaves the color alone.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProdLineIngredient : MonoBehaviour
{
    [SerializeField] Image image;
    [SerializeField] TextMeshProUGUI text;
    private ItemSO ingredient;
    public bool loadProductionLineIngedientData(ItemSO ingredient, int quantity)
    {
        this.ingredient = ingredient;

        int existingQuantity = HeroInventory.Instance.GetItemQuantityByItemId(ingredient.guid);

        image.sprite = ingredient.image;
        text.text = existingQuantity.ToString() + " / " + quantity.ToString();
        if (existingQuantity >= quantity)
        {
            text.overrideColorTags = true;
            text.color = new Color32(0, 0, 255, 255); // Blue
            return true;
        }
        else
        {
            return false;
        }
    }
}
