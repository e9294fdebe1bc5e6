/*
 * Tool item holding a durability number and a usage sound clip, returned by GetSound.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Tools")]
public class ToolSO : ItemSO
{
    public int durability;
    [SerializeField] private AudioClip usageSound;
    public AudioClip GetSound() { return usageSound; }
}
