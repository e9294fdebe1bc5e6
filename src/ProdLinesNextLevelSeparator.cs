/*
 * Declares no fields or methods, so it adds no behavior.
 */
using UnityEngine;

public class ProdLinesNextLevelSeparator : MonoBehaviour
{
}
