// Stands in for the game's backend: the world's NPCs and monstra, and fights with them and between
// heroes. A refused NPC or monstrum fight answers 400 with its reason.
using System;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        private static void MapFights(WebApplication app, GameState state, SocketHub hub)
        {
            var clock = new Timer(_ => hub.NpcClock(), null, 1000, 1000);
            app.Lifetime.ApplicationStopping.Register(() => clock.Dispose());

            Get(app, state, "/map/loadNpcs", (ctx, hero) => new
            {
                success = true,
                npcs = state.NpcsIn(hero.World).Select(n => new { id = n.Id, typeId = n.Type.Guid, x = n.X, y = n.Y, facing = n.Facing }).ToList(),
                monstra = state.MonstraIn(hero.World).Select(m => new { id = m.Type.Guid, lastKilledBy = m.LastKilledBy, birthTime = m.BirthTime, facing = "random" }).ToList()
            });

            MapFight(app, state, "/hero-actions/start-fight-with-npc", (ctx, hero) =>
            {
                var npc = state.NpcsIn(hero.World).FirstOrDefault(n => n.Id == Param(ctx, "npc_id"));
                if (npc == null) return ("There is no one to fight.", null);
                var fight = state.FightNpc(hero, npc, true);
                if (fight.Winner == "attacker") hub.ToWorld(hero.World, "npc_killed", new { npc_id = npc.Id, world_id = hero.World });
                return (null, fight.Json(Param(ctx, "include_fight_rounds") == "1"));
            });

            MapFight(app, state, "/hero-actions/start-fight-with-monstrum", (ctx, hero) =>
            {
                var monstrum = state.MonstraIn(hero.World).FirstOrDefault(m => m.Type.Guid == Param(ctx, "npc_id") && m.Alive);
                if (monstrum == null) return ("There is no one to fight.", null);
                var fight = state.FightMonstrum(hero, monstrum);
                if (fight.Winner == "attacker")
                {
                    hub.ToWorld(hero.World, "monstrum_killed", new
                    {
                        monstrum_id = monstrum.Type.Guid, world_id = hero.World, last_killed_by = monstrum.LastKilledBy, birth_time = monstrum.BirthTime
                    });
                }
                return (null, fight.Json(Param(ctx, "include_fight_rounds") == "1"));
            });

            // The result goes to the whole world, both heroes included.
            Post(app, state, "/hero-actions/start-fight-with-hero", (ctx, hero) =>
            {
                var target = hub.OnlineHeroes().FirstOrDefault(h => h.Id == IntParam(ctx, "hero_id"));
                if (target == null || target == hero || target.World != hero.World || !CanFight(hero) || !CanFight(target))
                {
                    return new { success = false };
                }
                var fight = state.FightHeroes(hero, target);
                hub.ToWorld(hero.World, "pvp_fight_result", new { fight = fight.Json(), world_id = hero.World });
                return new { success = true };
            });
        }

        private static bool CanFight(Hero hero) => hero.Health > 0 && hero.Stamina > 0;

        /// <summary>
        /// Maps an authenticated fight start: fight answers the refusal's reason, or the fight.
        /// </summary>
        private static void MapFight(WebApplication app, GameState state, string path, Func<HttpContext, Hero, (string refusal, object fight)> fight)
        {
            app.MapPost(path, (HttpContext ctx) =>
            {
                lock (state)
                {
                    var account = state.Authenticate(ctx.Request.Headers.Authorization.ToString());
                    if (account == null) return Results.Unauthorized();
                    var (refusal, answer) = CanFight(account.Hero) ? fight(ctx, account.Hero) : ("Too weak to fight.", null);
                    return refusal == null ? Json(answer) : Results.Json(new { message = refusal }, JsonOptions, statusCode: StatusCodes.Status400BadRequest);
                }
            });
        }
    }
}
