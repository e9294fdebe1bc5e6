// Stands in for the game's backend: passages, sea journeys, the bank and the admin teleport.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        private static void MapLocations(WebApplication app, GameState state)
        {
            var places = Places.Load(Path.Combine(AppContext.BaseDirectory, "Resources"));

            // The passage under the hero's stored tile takes it to its destination.
            Post(app, state, "/map/passage", (ctx, hero) =>
            {
                var passage = places.Passages.FirstOrDefault(p => p.World == hero.World && p.X == hero.X && p.Y == hero.Y);
                string refusal = passage == null ? "There is no passage here."
                    : hero.Health <= 0 || hero.Stamina <= 0 ? "You are too weak to use the passage."
                    : hero.Level < passage.Level ? $"Reach level {passage.Level} to use this passage." : null;
                if (refusal != null) return new { success = false, errorMessage = refusal, playerData = GameState.Essentials(hero) };
                (hero.World, hero.X, hero.Y) = (passage.ToWorld, passage.ToX, passage.ToY);
                return new { success = true, errorMessage = "", playerData = GameState.Essentials(hero) };
            });

            // The journey starts now: the hero pays, and stands at the destination port once it ends.
            Post(app, state, "/map/port/{guid}", (ctx, hero) =>
            {
                var route = places.Routes.GetValueOrDefault((string)ctx.Request.RouteValues["guid"]);
                string refusal = route == null ? "There is no such sea route."
                    : hero.Level < route.Level ? $"Reach level {route.Level} to use this port."
                    : hero.Gold < route.Cost ? "You don't have enough gold." : null;
                if (refusal != null) return new { success = false, errorMessage = refusal, playerData = GameState.Essentials(hero) };
                int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                hero.Gold -= route.Cost;
                (hero.OccupiedWith, hero.OccupationStart, hero.OccupationFinish) = ("journey", now, now + route.Seconds);
                (hero.World, hero.X, hero.Y) = (route.ToWorld, route.ToX, route.ToY);
                return new { success = true, errorMessage = "", playerData = GameState.Essentials(hero) };
            });

            Get(app, state, "/bank/info", (ctx, hero) => BankInfo(hero, null));
            Post(app, state, "/bank/insert", (ctx, hero) => BankMove(hero, IntParam(ctx, "amount")));
            Post(app, state, "/bank/remove", (ctx, hero) => BankMove(hero, -IntParam(ctx, "amount")));

            // Admin only: the body {worldId, x, y} is where the hero now stands.
            app.MapPost("/hero/adminTeleport", async (HttpContext ctx) =>
            {
                using var body = await JsonDocument.ParseAsync(ctx.Request.Body);
                var to = body.RootElement;
                lock (state)
                {
                    var account = state.Authenticate(ctx.Request.Headers.Authorization.ToString());
                    if (account == null) return Results.Unauthorized();
                    if (account.Hero.Id != 1) return Results.StatusCode(StatusCodes.Status403Forbidden);
                    var hero = account.Hero;
                    (hero.World, hero.X, hero.Y) = (to.GetProperty("worldId").GetInt32(), to.GetProperty("x").GetInt32(), to.GetProperty("y").GetInt32());
                    return Json(new { success = true });
                }
            });
        }

        /// <summary>
        /// Moves gold into the bank (amount > 0) or out of it (amount < 0); more than is held is
        /// refused.
        /// </summary>
        private static object BankMove(Hero hero, int amount)
        {
            if (amount > hero.Gold) return BankInfo(hero, "You don't have that much gold.");
            if (-amount > hero.Bank) return BankInfo(hero, "You don't have that much gold in the bank.");
            hero.Gold -= amount;
            hero.Bank += amount;
            return BankInfo(hero, null);
        }

        private static object BankInfo(Hero hero, string refusal)
        {
            return new { success = refusal == null, gold = hero.Gold, bank = hero.Bank, errorMessage = refusal ?? "" };
        }
    }
}
