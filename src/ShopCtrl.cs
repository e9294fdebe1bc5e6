using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop panel that lists the items a shop sells, one ShopItemSlot each; a slot buys one unit per
/// click.
/// </summary>
public class ShopCtrl : MonoBehaviour
{
    [SerializeField] Transform _shopItemsWrapper;
    [SerializeField] TextMeshProUGUI _title;
    [SerializeField] ShopItemSlot _shopItemSlotPrefab;

    void Start()
    {
        transform.Find("Top Bar/CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(HidePanel);
        // The panel hides itself after wiring in Start, so it must begin active in the scene.
        HidePanel();
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public void loadLocation(Location foundLocation)
    {
        ShopSO shopSO = (ShopSO)foundLocation.locationSO;

        gameObject.SetActive(true);
        _title.text = shopSO.name;

        foreach (Transform child in _shopItemsWrapper)
        {
            Destroy(child.gameObject);
        }
        foreach (ShopItem shopItem in shopSO.GetAvailableItems())
        {
            // The item sits in the field its itemType names, e.g. item_Weapon for a Weapon.
            shopItem.item = (ItemSO)typeof(ShopItem).GetField("item_" + shopItem.itemType).GetValue(shopItem);
            ShopItemSlot shopItemSlot = Instantiate(_shopItemSlotPrefab, _shopItemsWrapper);
            shopItemSlot.loadItemData(shopItem);
        }
    }
}
