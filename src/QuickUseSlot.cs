/*
 * One slot of the quick-use belt. It shows an item's icon and quantity, and a left click uses the
 * item through HeroInventory.UseItem with the stored baggageItemId. A right click only logs.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuickUseSlot : MonoBehaviour, IPointerClickHandler
{
    public ItemSO item;
    public TextMeshProUGUI slotQuantity;
    public Image image;
    
    public int baggageItemId { get; private set; }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log("Right-clicked Eq Item!");
            return;
        }
        Debug.Log("Left-clicked Eq Item!");
        // loadItemData and setBaggageItemId must have run first, or the item is null and the id is
        // 0.
        HeroInventory.Instance.UseItem(item, baggageItemId);
        return;
    }
    
    public void loadItemData(ItemSO item)
    {
        this.item = item;
        image.sprite = item.image;
    }

    public void setQuantity(int quantity)
    {
        // The quantity is only displayed, not stored on the slot.
        this.slotQuantity.text = quantity.ToString();
    }
    public void setBaggageItemId(int baggageItemId)
    {
        this.baggageItemId = baggageItemId;
    }

}
