/*
 * Weapon item linking a Weapon model with a SoundEvent and a WeaponType, each serialized and read
 * through its getter.
 */
using UnityEngine;
using Sonity;

[CreateAssetMenu(menuName = "Items/Weapons")]
public class WeaponSO : ItemSO
{
    public Weapon model;
    
    [SerializeField] private SoundEvent weaponSound;
    [SerializeField] private WeaponType type;
    
    public SoundEvent GetSound() { return weaponSound; }
    public WeaponType GetItemType() { return type; }
}
