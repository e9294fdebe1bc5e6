/*
 * Editor-created asset for an animal character, holding how far it may roam from its spawn in
 * tiles and an animation speed multiplier that the inspector limits to 0.1–2.0.
 */
using System;
using UnityEngine;
using Sonity;

[CreateAssetMenu(menuName = "Characters/Animals")]
public class AnimalSO : CharacterSO
{
    [SerializeField]
    [Tooltip("How far the animal can roam from its spawn position (in tiles). Use 2-3 for small enclosures, 5-10 for open areas.")]
    private int searchRadius = 3;
    
    [SerializeField]
    [Tooltip("Animation speed multiplier. 1.0 = normal speed, 0.5 = half speed, 2.0 = double speed")]
    [Range(0.1f, 2.0f)]
    private float animationSpeed = 1.0f;
    
    /// <summary>
    /// Both getters return the stored values unchanged, and the code itself applies no clamping.
    /// </summary>
    public int GetSearchRadius() { return searchRadius; }
    public float GetAnimationSpeed() { return animationSpeed; }
}
