// Stands in for the game's backend: a fight computed from both sides' stats, round by round, in the
// FightResponse shape the client reads.
using System;
using System.Collections.Generic;

namespace Server
{
    /// <summary>
    /// One side of a fight: a hero (its stats follow its level, as an enemy's do in EnemySO) or an
    /// NPC (its type's stats, at full health).
    /// </summary>
    public class Fighter
    {
        public string Id, Name;
        public int Level, Damage, Defence, ChanceToHit, ChanceToDodge, Health, HealthMax, Stamina, StaminaMax;

        public static Fighter Of(Hero hero)
        {
            return new Fighter
            {
                Id = hero.Id.ToString(), Name = hero.Name, Level = hero.Level,
                Damage = 15 * hero.Level, Defence = 10 * hero.Level,
                ChanceToHit = 60 + hero.Level * 3 / 10, ChanceToDodge = 20 + hero.Level / 10,
                Health = hero.Health, HealthMax = hero.MaxHealth, Stamina = hero.Stamina, StaminaMax = hero.MaxStamina
            };
        }

        public static Fighter Of(NpcType type, string id)
        {
            return new Fighter
            {
                Id = id, Name = type.Name, Level = type.Level, Damage = type.Damage, Defence = type.Defence,
                ChanceToHit = type.ChanceToHit, ChanceToDodge = type.ChanceToDodge,
                Health = type.Health, HealthMax = type.Health, Stamina = type.Stamina, StaminaMax = type.Stamina
            };
        }

        public object Stats()
        {
            return new
            {
                id = Id, name = Name, level = Level, damage = Damage, defence = Defence,
                chanceToHit = ChanceToHit, chanceToDodge = ChanceToDodge,
                health = Health, healthMax = HealthMax, stamina = Stamina, staminaMax = StaminaMax, mana = 0, manaMax = 0
            };
        }
    }

    public class Fight
    {
        /// <summary>
        /// After this many blows with both standing, the fight is a draw.
        /// </summary>
        public const int MaxRounds = 20;
        private static readonly string[] BodyParts = { "head", "chest", "arms", "legs" };

        public readonly Fighter Attacker, Defender;
        /// <summary>
        /// "attacker", "defender" or "draw".
        /// </summary>
        public string Winner = "draw";
        public int AttackerXp, DefenderXp;
        private readonly object initialStats;
        private readonly List<object> rounds = new List<object>();

        /// <summary>
        /// The sides strike in turn, the attacker first. A blow costs the striker a point of stamina;
        /// it is dodged with the odds of the target's dodge against the striker's hit, else it takes
        /// the striker's damage less half the target's defence (at least 1, give or take a fifth;
        /// twice that for one blow in ten, a critical). The side that falls to 0 health, or has no
        /// stamina left to strike, loses; the winner gains 10 experience a level of the loser.
        /// </summary>
        public Fight(Fighter attacker, Fighter defender)
        {
            Attacker = attacker;
            Defender = defender;
            initialStats = new { attacker = attacker.Stats(), defender = defender.Stats() };
            var dice = Random.Shared;
            for (int i = 0; i < MaxRounds && Winner == "draw"; i++)
            {
                bool attackerStrikes = i % 2 == 0;
                Fighter striker = attackerStrikes ? attacker : defender, target = attackerStrikes ? defender : attacker;
                if (striker.Stamina <= 0)
                {
                    Winner = attackerStrikes ? "defender" : "attacker";
                    break;
                }
                striker.Stamina--;
                string outcome = "dodge";
                int damage = 0;
                if (dice.Next(striker.ChanceToHit + target.ChanceToDodge) >= target.ChanceToDodge)
                {
                    damage = Math.Max(1, Math.Max(1, striker.Damage - target.Defence / 2) * (80 + dice.Next(41)) / 100);
                    outcome = dice.Next(10) == 0 ? "critical" : "hit";
                    if (outcome == "critical") damage *= 2;
                    target.Health = Math.Max(0, target.Health - damage);
                }
                rounds.Add(new
                {
                    attacker = striker.Name, defender = target.Name, outcome, damage,
                    hitInto = outcome == "dodge" ? null : BodyParts[dice.Next(BodyParts.Length)],
                    newStats = new
                    {
                        attacker = new { health = striker.Health, stamina = striker.Stamina },
                        defender = new { health = target.Health, stamina = target.Stamina }
                    }
                });
                if (target.Health == 0) Winner = attackerStrikes ? "attacker" : "defender";
            }
            if (Winner == "attacker") AttackerXp = 10 * defender.Level;
            if (Winner == "defender") DefenderXp = 10 * attacker.Level;
        }

        public object Json(bool withRounds = true)
        {
            return new
            {
                initialStats,
                fightRounds = withRounds ? rounds : null,
                finalStats = new { attacker = Attacker.Stats(), defender = Defender.Stats() },
                fightOutcome = new { winner = Winner, experienceGained = new { attacker = AttackerXp, defender = DefenderXp } }
            };
        }
    }
}
