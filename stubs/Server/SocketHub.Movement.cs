// Stands in for the game's backend: walking over the /ws WebSocket. A hero's new path is passed on to
// the other heroes of its world; each step is checked against the stored position and stamina.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Server
{
    public partial class SocketHub
    {
        /// <summary>
        /// Passes the path on to the other heroes of the world, who walk it from its start tile.
        /// </summary>
        private async Task RegisterNewPath(Connection conn, JsonElement data)
        {
            List<Connection> others;
            object path;
            lock (state)
            {
                others = OthersInWorld(conn.Hero);
                path = new
                {
                    heroID = conn.Hero.Id,
                    path = data.GetProperty("path").GetString(),
                    startX = data.GetProperty("startX").GetInt32(),
                    startY = data.GetProperty("startY").GetInt32()
                };
                conn.Hero.PathEnd = PathEnd(data.GetProperty("startX").GetInt32(), data.GetProperty("startY").GetInt32(), data.GetProperty("path").GetString());
            }
            await Send(others, "hero_new_path", path);
        }

        /// <summary>
        /// A step to a tile next to the stored position, by a hero with stamina, is stored and
        /// costs one stamina. Any other step is refused with the stored position.
        /// </summary>
        private async Task UpdateHeroPosition(Connection conn, JsonElement data)
        {
            int x = data.GetProperty("x").GetInt32(), y = data.GetProperty("y").GetInt32();
            object refusal = null;
            lock (state)
            {
                var hero = conn.Hero;
                string error = hero.Stamina <= 0 ? "Too weak to move."
                    : Math.Max(Math.Abs(x - hero.X), Math.Abs(y - hero.Y)) != 1 ? "You can't get there from here."
                    : null;
                if (error == null)
                {
                    hero.X = x;
                    hero.Y = y;
                    hero.Stamina--;
                }
                else
                {
                    refusal = new { error, posX = hero.X, posY = hero.Y };
                }
            }
            if (refusal != null) await Send(new List<Connection> { conn }, "hero_update_position", refusal);
            else AttackIfNextToAggressiveNpc(conn.Hero);
        }
    }
}
