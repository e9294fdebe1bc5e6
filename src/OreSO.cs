/*
 * Abstract ore item that adds a separate sprite for map display next to the item image.
 */
using UnityEngine;

public abstract class OreSO : ItemSO
{
    public Sprite mapImage;
}
