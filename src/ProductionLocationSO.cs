/*
 * An asset for a production location tied to one occupation with its production lines. Given an
 * occupation level, it chooses which lines to offer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Locations/Production Locations")]
public class ProductionLocationSO : LocationSO
{
    [SerializeField] private OccupationSO _occupation;
    [SerializeField] ProductionLineSO[] availableProductionLines;

    public ProductionLineSO[] GetAllProductionLines() => availableProductionLines;

    public ProductionLineSO[] GetAvailableProductionLines(int level)
    {
        List<ProductionLineSO> availableLines = new List<ProductionLineSO>();

        if (level > 0)
        {
            availableLines = availableProductionLines
                .Where(line => line.requiredOccupationLevel > 0 && line.requiredOccupationLevel <= level)
                .GroupBy(line => line.produced)
                .Select(group =>
                    group.FirstOrDefault(line => line.requiredOccupationLevel > 0) ??
                    group.First())
                .ToList();

            // One more line is added: the one with the lowest requirement above level. OrderBy is
            // stable, so ties resolve to array order. Example: requirements A1, A1, B2, C4, D5 at
            // level 2 give A, B, C.
            ProductionLineSO nextLevelLine = availableProductionLines
                .Where(line => line.requiredOccupationLevel > level)
                .OrderBy(line => line.requiredOccupationLevel)
                .FirstOrDefault();

            if (nextLevelLine != null)
            {
                availableLines.Add(nextLevelLine);
            }

            availableLines = availableLines
                .OrderBy(line => line.requiredOccupationLevel)
                .ToList();
        }
        else
        {
            // At level 0 or below, every line requiring 0 or 1 is listed, without the grouping.
            availableLines = availableProductionLines
                .Where(line => line.requiredOccupationLevel == 0 || line.requiredOccupationLevel == 1)
                .OrderBy(line => line.requiredOccupationLevel)
                .ToList();
        }

        return availableLines.ToArray();
    }

    public OccupationSO GetOccupation() => _occupation;
}
