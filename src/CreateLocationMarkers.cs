/*
 * Gives each qualifying direct child of this object a marker instance, plus a light instance when
 * a light prefab is assigned, during Awake. Both instances are parented under that child. Children
 * with no MonoBehaviour, with an AreaMine or with a LocationPlaceholder are skipped.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CreateLocationMarkers : MonoBehaviour
{
    [SerializeField] private GameObject markerPrefab;
    [SerializeField] private GameObject lightPrefab;
    
    private void Awake()
    {
        // Check if required prefabs are assigned
        if (markerPrefab == null)
        {
            Debug.LogWarning("[CreateLocationMarkers] markerPrefab is not assigned in Inspector - skipping marker creation");
            // A missing marker prefab stops the whole pass, while a missing light prefab only
            // drops the lights.
            return;
        }
        
        if (lightPrefab == null)
        {
            Debug.LogWarning("[CreateLocationMarkers] lightPrefab is not assigned in Inspector - skipping light creation");
        }
        
        
        // Only direct children are visited, so deeper descendants get nothing.
        foreach (Transform child in transform)
        {   
            // exclude monos for gameobjects    
            if (child.GetComponents<MonoBehaviour>().Length == 0)
            {
                continue;
            } 
            
            // exclude mines
            AreaMine areaMine = child.GetComponent<AreaMine>();
            if (areaMine != null)
            {
                continue;
            } 
            
            // exclude locations placeholders
            LocationPlaceholder locationPlaceholder = child.GetComponent<LocationPlaceholder>();
            if (locationPlaceholder != null)
            {
                continue;
            }
            
            Instantiate(markerPrefab, child.transform);
            
            // Only instantiate light if prefab is assigned
            if (lightPrefab != null)
            {
                Instantiate(lightPrefab, child.transform);
            }
        }
    }
}
