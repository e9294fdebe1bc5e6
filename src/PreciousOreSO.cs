/*
 * Ore type with no fields of its own, created from the precious ores menu entry.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Ores/Precious")]
public class PreciousOreSO : OreSO
{
}
