/*
 * Abstract base for item assets that adds a sprite image to the inherited guid.
 */
using UnityEngine;

public abstract class ItemSO : BaseScriptableObject
{
    public Sprite image;
}
