/*
 * Shows an item on the map, preferring an ore's or consumable's map sprite over the item image and
 * scaling it to fit half a tile.
 */
using UnityEngine;

public class Ore : MonoBehaviour
{
    [SerializeField] private ItemSO _itemSO;
    [SerializeField] private SpriteRenderer _spriteRenderer;
    public float tileSize = 1f;

    public void Init(ItemSO itemSO) {
        _itemSO = itemSO;
        _spriteRenderer.sprite = _itemSO.image;

        Sprite mapSprite = null;
        if (itemSO is OreSO oreSO && oreSO.mapImage != null) {
            mapSprite = oreSO.mapImage;
        } else if (itemSO is ConsumableSO consumableSO && consumableSO.mapImage != null) {
            mapSprite = consumableSO.mapImage;
        }
        
        if (mapSprite != null) {
            _spriteRenderer.sprite = mapSprite;
        }

        Vector2 spriteSize = _spriteRenderer.sprite.bounds.size;
        float maxDimension = Mathf.Max(spriteSize.x, spriteSize.y);
        // The larger sprite side is scaled to half of tileSize; a 2-unit sprite with tileSize 1
        // gets scale 0.25, and zero-sized bounds keep scale 1.
        float scale = maxDimension > 0 ? (tileSize / maxDimension / 2) : 1f;
        _spriteRenderer.transform.localScale = new Vector3(scale, scale, 1);
    }

    public ItemSO GetItemSO() {
        return _itemSO;
    }
    
    public OreSO GetOreSO() {
        return _itemSO as OreSO;
    }
}
