// Stands in for the game's backend: NPC news over the /ws WebSocket. Every second the NPCs due to move
// step and killed ones due again appear; an aggressive NPC (of a higher level than the hero) attacks
// a hero who stops next to it; fights and kills are told to the whole world.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class SocketHub
    {
        /// <summary>
        /// Sends to every socket of the world without waiting; may be called under the state lock.
        /// </summary>
        public void ToWorld(int world, string action, object data)
        {
            List<Connection> targets;
            lock (state) targets = connections.Where(c => c.Hero.World == world).ToList();
            _ = Send(targets, action, data);
        }

        public void NpcClock()
        {
            List<(int world, string action, object data)> messages;
            lock (state) messages = state.NpcTick();
            foreach (var (world, action, data) in messages) ToWorld(world, action, data);
        }

        /// <summary>
        /// The tile where a path of steps (dx + 200 * dy, joined by ";") from (x, y) ends.
        /// </summary>
        private static (int x, int y) PathEnd(int x, int y, string path)
        {
            foreach (string part in path.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int step = int.Parse(part);
                int dy = (int)Math.Round(step / 200.0);
                x += step - 200 * dy;
                y += dy;
            }
            return (x, y);
        }

        /// <summary>
        /// A living hero that stops where its path ends, next to an NPC of a higher level, is
        /// attacked by it.
        /// </summary>
        private void AttackIfNextToAggressiveNpc(Hero hero)
        {
            lock (state)
            {
                if (hero.PathEnd != (hero.X, hero.Y) || hero.Health <= 0 || hero.Stamina <= 0) return;
                var npc = state.NpcsIn(hero.World).FirstOrDefault(n =>
                    n.Type.Level > hero.Level && Math.Max(Math.Abs(n.X - hero.X), Math.Abs(n.Y - hero.Y)) <= 1);
                if (npc == null) return;
                var fight = state.FightNpc(hero, npc, false);
                ToWorld(hero.World, "npc_fight_result", new
                {
                    hero_id = hero.Id, world_id = hero.World, npc_instance_id = npc.Id, npc_type_id = npc.Type.Guid,
                    fight_data = fight.Json()
                });
                if (fight.Winner == "defender") ToWorld(hero.World, "npc_killed", new { npc_id = npc.Id, world_id = hero.World });
            }
        }
    }
}
