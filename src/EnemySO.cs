/*
 * Enemy stat asset with two ways to fill in its numbers. RecalculateFromLevel sets every stat from
 * the level alone, using the per-level constants. RecalculateCombatFromBaseStats keeps the base
 * stats and derives defence, damage, hit and dodge from them, so calling it after the first
 * rewrites those four values. OnValidate keeps level at 1 or above and clamps the ranged fields.
 */
using System;
using Sonity;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Characters/Enemies")]
public class EnemySO : CharacterSO
{
    /// <summary>
    /// Growth rates for RecalculateFromLevel; the two float rates also weight hit and dodge in
    /// RecalculateCombatFromBaseStats.
    /// </summary>
    private const int StatGainPerLevel = 5;
    private const int HealthGainPerLevel = 10;
    private const int StaminaGainPerLevel = 10;
    private const int DamageGainPerLevel = 15;
    private const int DefenceGainPerLevel = 10;
    private const int BaseChanceToHit = 60;
    private const int BaseChanceToDodge = 20;
    private const float HitGainPerLevel = 0.3f;
    private const float DodgeGainPerLevel = 0.1f;

    public int level;
    public string name;
    [Range(0,500)] public int damage;
    [Range(0,500)] public int defence;
    [Range(0,100)] public int chanceToHit;
    [Range(0,100)] public int chanceToDodge;
    [Range(0,500)] public int health;
    [Range(0,500)] public int stamina;
    [Range(0,500)] public int mana;
    public int strength;
    public int endurance;
    public int quickness;
    public int vitality;
    public int dexterity;
    public int intelligence;

    /// <summary>
    /// Overwrites every stat from level alone. Example: level 10 gives base stats of 70,
    /// intelligence 30, health and stamina 140, mana 0, damage 150, defence 100, hit 63 and dodge
    /// 21.
    /// </summary>
    public void RecalculateFromLevel()
    {
        if (level < 1)
        {
            level = 1;
        }

        strength = 20 + level * StatGainPerLevel;
        endurance = 20 + level * StatGainPerLevel;
        quickness = 20 + level * StatGainPerLevel;
        vitality = 20 + level * StatGainPerLevel;
        dexterity = 20 + level * StatGainPerLevel;
        intelligence = 20 + level;

        health = Mathf.Clamp(40 + level * HealthGainPerLevel, 0, 500);
        stamina = Mathf.Clamp(40 + level * StaminaGainPerLevel, 0, 500);
        mana = 0;

        // Damage reaches the 500 cap from level 34, where the raw value is 510, and defence
        // reaches it at level 50.
        damage = Mathf.Clamp(level * DamageGainPerLevel, 0, 500);
        defence = Mathf.Clamp(level * DefenceGainPerLevel, 0, 500);
        chanceToHit = Mathf.Clamp(Mathf.RoundToInt(BaseChanceToHit + level * HitGainPerLevel), 0, 100);
        chanceToDodge = Mathf.Clamp(Mathf.RoundToInt(BaseChanceToDodge + level * DodgeGainPerLevel), 0, 100);
    }

    /// <summary>
    /// Leaves level and the base stats untouched. Example: level 12, strength 84, endurance and
    /// vitality 60 give defence 24 and raw damage 30. That damage scales to 75 and is pulled into
    /// the band 48–72, so damage ends at 72.
    /// </summary>
    public void RecalculateCombatFromBaseStats()
    {
        // Defence is fully derived from defense contributors.
        int defenceFromStats = Mathf.RoundToInt(level * 0.75f + endurance * 0.15f + vitality * 0.1f);
        defence = Mathf.Clamp(defenceFromStats, 0, 500);

        // Damage is fully derived from offense contributors and soft-linked to defence.
        int damageFromStats = Mathf.RoundToInt(level * 0.75f + strength * 0.25f);
        int scaledDamage = Mathf.RoundToInt(damageFromStats * 2.5f);
        if (defence > 0)
        {
            int softMinDamage = defence * 2;
            int softMaxDamage = defence * 3;
            scaledDamage = Mathf.Clamp(scaledDamage, softMinDamage, softMaxDamage);
        }
        damage = Mathf.Clamp(scaledDamage, 0, 500);

        // Dexterity counts fully toward hit and half toward dodge, quickness the reverse, and
        // intelligence equally on both sides.
        float weightedOffense = dexterity + quickness * 0.5f + intelligence * 0.25f + level * HitGainPerLevel;
        float weightedDefense = dexterity * 0.5f + quickness + intelligence * 0.25f + level * DodgeGainPerLevel;
        float weightTotal = weightedOffense + weightedDefense;

        // If the weights sum to about zero or less, for instance with all these stats and level at
        // 0, the ratio below has no meaning, so both chances fall back to 50.
        if (weightTotal <= 0.001f)
        {
            chanceToHit = 50;
            chanceToDodge = 50;
            return;
        }

        chanceToHit = Mathf.Clamp(Mathf.RoundToInt((weightedOffense / weightTotal) * 100f), 0, 100);
        // On this path hit and dodge always add up to 100.
        chanceToDodge = Mathf.Clamp(100 - chanceToHit, 0, 100);
    }

    /// <summary>
    /// Unity calls this in the editor when the asset changes. It only clamps the stored values to
    /// the same limits as their Range attributes and recalculates nothing.
    /// </summary>
    void OnValidate()
    {
        if (level < 1)
        {
            level = 1;
        }

        damage = Mathf.Clamp(damage, 0, 500);
        defence = Mathf.Clamp(defence, 0, 500);
        chanceToHit = Mathf.Clamp(chanceToHit, 0, 100);
        chanceToDodge = Mathf.Clamp(chanceToDodge, 0, 100);
        health = Mathf.Clamp(health, 0, 500);
        stamina = Mathf.Clamp(stamina, 0, 500);
        mana = Mathf.Clamp(mana, 0, 500);
    }
}
