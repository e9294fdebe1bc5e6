/*
 * Ore type with no fields of its own, created from the regular ores menu entry.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Ores/Regular")]
public class RegularOreSO : OreSO
{
}
