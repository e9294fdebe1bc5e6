// Stands in for the game's backend: the NPCs of each world, spawned from its config on tiles where
// they may stand, walking about now and then, killed in fights and spawned again later; the monstra,
// each on its tile, gone for its inactive time after a kill; and the fights with them and between
// heroes, whose outcome is stored on the heroes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public class Npc
    {
        public string Id;
        public NpcType Type;
        public int World, X, Y;
        public string Facing = "random";
        public DateTime NextMoveAt;
    }

    public class Monstrum
    {
        public MonstrumType Type;
        public string LastKilledBy;
        /// <summary>
        /// Unix seconds when a killed monstrum is back.
        /// </summary>
        public long BirthTime;

        public bool Alive => string.IsNullOrEmpty(LastKilledBy) || BirthTime <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// A killed NPC of the world is replaced at DueAt.
    /// </summary>
    public class Respawn
    {
        public int World;
        public DateTime DueAt;
    }

    public partial class Hero
    {
        /// <summary>
        /// The tile where the hero's last registered path ends.
        /// </summary>
        public (int x, int y)? PathEnd;
    }

    public partial class GameState
    {
        public const int NpcsPerWorld = 5;
        public const int NpcRespawnSeconds = 30;
        private readonly Dictionary<int, List<Npc>> npcs = new Dictionary<int, List<Npc>>();
        private Dictionary<string, Monstrum> monstra;
        public readonly List<Respawn> Respawns = new List<Respawn>();

        /// <summary>
        /// The world's NPCs, spawned on the first call.
        /// </summary>
        public List<Npc> NpcsIn(int world)
        {
            if (!npcs.TryGetValue(world, out var list))
            {
                npcs[world] = list = new List<Npc>();
                for (int i = 0; i < NpcsPerWorld; i++) SpawnNpc(world);
            }
            return list;
        }

        public IEnumerable<Monstrum> MonstraIn(int world)
        {
            monstra ??= Catalog.MonstrumTypes.ToDictionary(t => t.Guid, t => new Monstrum { Type = t });
            return monstra.Values.Where(m => m.Type.WorldId == world);
        }

        /// <summary>
        /// A new NPC of a type drawn by the world's probabilities, on a free tile; null when the world
        /// has no enemies or no free tile.
        /// </summary>
        public Npc SpawnNpc(int world)
        {
            if (!Catalog.Worlds.TryGetValue(world, out var info) || info.Enemies.Count == 0) return null;
            var free = info.Tiles.Where(t => Free(world, t.x, t.y)).ToList();
            if (free.Count == 0) return null;
            int roll = Random.Shared.Next(info.Enemies.Sum(e => e.probability));
            var type = info.Enemies.First(e => (roll -= e.probability) < 0).type;
            var tile = free[Random.Shared.Next(free.Count)];
            var npc = new Npc { Id = Guid.NewGuid().ToString(), Type = type, World = world, X = tile.x, Y = tile.y, NextMoveAt = NextMove() };
            NpcsIn(world).Add(npc);
            return npc;
        }

        private bool Free(int world, int x, int y)
        {
            return !NpcsIn(world).Any(n => n.X == x && n.Y == y) && !MonstraIn(world).Any(m => m.Type.X == x && m.Type.Y == y);
        }

        private static DateTime NextMove() => DateTime.UtcNow.AddSeconds(Random.Shared.Next(5, 16));

        private bool HeroNextTo(int world, int x, int y)
        {
            return Accounts.Any(a => a.Hero.World == world && Math.Max(Math.Abs(a.Hero.X - x), Math.Abs(a.Hero.Y - y)) <= 1);
        }

        /// <summary>
        /// What time brings: each NPC whose time has come steps to a free neighbouring tile where NPCs
        /// may stand, unless a hero stands next to it; killed NPCs due again are spawned. Returns the
        /// socket messages for the worlds.
        /// </summary>
        public List<(int world, string action, object data)> NpcTick()
        {
            var messages = new List<(int, string, object)>();
            var now = DateTime.UtcNow;
            foreach (var npc in npcs.Values.SelectMany(list => list).Where(n => n.NextMoveAt <= now).ToList())
            {
                npc.NextMoveAt = NextMove();
                if (HeroNextTo(npc.World, npc.X, npc.Y)) continue;
                var steps = Catalog.Worlds[npc.World].Tiles
                    .Where(t => Math.Max(Math.Abs(t.x - npc.X), Math.Abs(t.y - npc.Y)) == 1 && Free(npc.World, t.x, t.y)).ToList();
                if (steps.Count == 0) continue;
                var step = steps[Random.Shared.Next(steps.Count)];
                if (step.x != npc.X) npc.Facing = step.x < npc.X ? "left" : "right";
                npc.X = step.x;
                npc.Y = step.y;
                messages.Add((npc.World, "npc_update", new { npc_id = npc.Id, world_id = npc.World, x = npc.X, y = npc.Y, facing = npc.Facing, state = "idle" }));
            }
            foreach (var due in Respawns.Where(r => r.DueAt <= now).ToList())
            {
                Respawns.Remove(due);
                var npc = SpawnNpc(due.World);
                if (npc == null) continue;
                messages.Add((npc.World, "npc_spawned", new { npc_id = npc.Id, type_id = npc.Type.Guid, x = npc.X, y = npc.Y, facing = npc.Facing, world_id = npc.World }));
            }
            return messages;
        }

        /// <summary>
        /// A fight between the hero and an NPC of its world; the hero's health, stamina and
        /// experience are stored, and a killed NPC is spawned again later.
        /// </summary>
        public Fight FightNpc(Hero hero, Npc npc, bool heroAttacks)
        {
            Fighter heroSide = Fighter.Of(hero), npcSide = Fighter.Of(npc.Type, npc.Id);
            var fight = heroAttacks ? new Fight(heroSide, npcSide) : new Fight(npcSide, heroSide);
            Store(hero, heroSide, heroAttacks ? fight.AttackerXp : fight.DefenderXp);
            if (fight.Winner == (heroAttacks ? "attacker" : "defender"))
            {
                NpcsIn(npc.World).Remove(npc);
                Respawns.Add(new Respawn { World = npc.World, DueAt = DateTime.UtcNow.AddSeconds(NpcRespawnSeconds) });
            }
            return fight;
        }

        /// <summary>
        /// A won fight leaves the monstrum dead for its inactive minutes.
        /// </summary>
        public Fight FightMonstrum(Hero hero, Monstrum monstrum)
        {
            Fighter heroSide = Fighter.Of(hero);
            var fight = new Fight(heroSide, Fighter.Of(monstrum.Type, monstrum.Type.Guid));
            Store(hero, heroSide, fight.AttackerXp);
            if (fight.Winner == "attacker")
            {
                monstrum.LastKilledBy = hero.Name;
                monstrum.BirthTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                    + 60L * Random.Shared.Next(monstrum.Type.MinInactive, monstrum.Type.MaxInactive + 1);
            }
            return fight;
        }

        public Fight FightHeroes(Hero attacker, Hero defender)
        {
            Fighter attackerSide = Fighter.Of(attacker), defenderSide = Fighter.Of(defender);
            var fight = new Fight(attackerSide, defenderSide);
            Store(attacker, attackerSide, fight.AttackerXp);
            Store(defender, defenderSide, fight.DefenderXp);
            return fight;
        }

        private static void Store(Hero hero, Fighter side, int experience)
        {
            hero.Health = side.Health;
            hero.Stamina = side.Stamina;
            hero.GainExperience(experience);
        }
    }
}
