/*
 * Location asset that leads to a target world and tile coordinates, with a minimum level that
 * defaults to 1.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Locations/Passages")]
public class PassageSO : LocationSO
{
    [SerializeField] public int leadsToWorld;
    [SerializeField] public int leadsToCoordX;
    [SerializeField] public int leadsToCoordY;
    [SerializeField] public int levelRequirement = 1;

    public int GetLevelRequirement() { return levelRequirement; }
}
