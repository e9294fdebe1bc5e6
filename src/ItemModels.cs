/// <summary>
/// Stats of a consumable item, kept in its ConsumableSO asset. The recovery values are what the
/// item gives back when used; the server's actual recovery may be capped lower.
/// </summary>
[System.Serializable]
public class Consumable
{
    public string name;
    public int healthRecovery;
    public int staminaRecovery;
    public int manaRecovery;
}

/// <summary>
/// Stats of a weapon item, kept in its WeaponSO asset.
/// </summary>
[System.Serializable]
public class Weapon
{
    public int durabilityMax;
}

/// <summary>
/// Stats of an armour item, kept in its ArmourSO asset.
/// </summary>
[System.Serializable]
public class Armour
{
    public int durabilityMax;
}
