/*
 * Gathers NPC destination cells from the children of the objects tagged MovementGraph,
 * LocationsWrapper and NPCPassages, rounding each child's world position to whole grid
 * coordinates. A missing tagged object only logs a warning and is skipped, so the result may come
 * from any subset of the three. Duplicate positions are kept, which weights random picks toward
 * cells that appear more than once.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCPathVertexCollector
{
    public static List<Vector2Int> CollectNPCTargets()
    {
        List<Vector2Int> newNpcTargets = new List<Vector2Int>();
        List<GameObject> parentGameObjects = new List<GameObject>();

        GameObject graphParentObject = GameObject.FindWithTag("MovementGraph");
        if (graphParentObject != null)
        {
            parentGameObjects.Add(graphParentObject);
        }
        else
        {
            Debug.LogWarning("MovementGraph GameObject not found!");
        }


        GameObject locationsParentObject = GameObject.FindWithTag("LocationsWrapper");
        if (locationsParentObject != null)
        {
            parentGameObjects.Add(locationsParentObject);
        }
        else
        {
            Debug.LogWarning("LocationsWrapper GameObject not found!");
        }

        GameObject passagesParentObject = GameObject.FindWithTag("NPCPassages");
        if (passagesParentObject != null)
        {
            parentGameObjects.Add(passagesParentObject);
        }
        else
        {
            Debug.LogWarning("NPCPassages GameObject not found!");
        }

        foreach (GameObject parentObject in parentGameObjects)
        {
            int childCount = 0;

            // Iterating a Transform visits only its direct children, so grandchildren are not
            // collected. A child at x 4.6, y -1.2 becomes (5, -1).
            foreach (Transform child in parentObject.transform)
            {
                Vector2Int childPosition = new Vector2Int(
                    Mathf.RoundToInt(child.position.x),
                    Mathf.RoundToInt(child.position.y)
                );

                newNpcTargets.Add(childPosition);
                childCount++;
            }
        }

        if (newNpcTargets.Count == 0)
        {
            Debug.LogWarning("NPCPathVertexCollector: No NPC targets found! NPCs will not be able to stroll.");
        }

        return newNpcTargets;
    }

}
