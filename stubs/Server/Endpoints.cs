// Stands in for the game's backend: the REST endpoints. Parameters come from the query string (on
// POST too); bodies are ignored. Every path but /auth/* needs "Authorization: Bearer <token>".
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static partial class Endpoints
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions();

        public static void Map(WebApplication app, GameState state, SocketHub hub)
        {
            // --- auth ---
            app.MapPost("/auth/login", (HttpContext ctx) =>
            {
                lock (state)
                {
                    var account = state.FindLogin(Param(ctx, "email"), Param(ctx, "password"));
                    if (account == null) return Json(new { status = "error", data = (object)null });
                    return Json(new { status = "success", data = new { access_token = state.NewToken(account), user_name = account.Hero.Name } });
                }
            });

            app.MapPost("/auth/register", (HttpContext ctx) =>
            {
                string name = Param(ctx, "name"), email = Param(ctx, "email");
                lock (state)
                {
                    bool nameTaken = state.NameTaken(name), emailTaken = state.EmailTaken(email);
                    if (nameTaken || emailTaken)
                    {
                        return Json(new { success = false, data = new {
                            token = (string)null,
                            name = nameTaken ? "The name has already been taken." : null,
                            email = emailTaken ? "The email has already been taken." : null } });
                    }
                    var account = state.CreateAccount(name, IntParam(ctx, "raceId"), email, Param(ctx, "password"));
                    return Json(new { success = true, data = new { token = state.NewToken(account), name, email } });
                }
            });

            app.MapPost("/auth/registerGuest", (HttpContext ctx) =>
            {
                lock (state)
                {
                    string name;
                    do name = "Guest" + Random.Shared.Next(1000, 10000); while (state.NameTaken(name));
                    var account = state.CreateAccount(name, IntParam(ctx, "raceId"), null, null);
                    return Json(new { success = true, data = new { token = state.NewToken(account), name, email = (string)null } });
                }
            });

            // --- hero ---
            Get(app, state, "/hero/getFullData", (ctx, hero) => new
            {
                serverStartTime = state.StartTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                heroData = GameState.FullData(hero.Landed())
            });

            Get(app, state, "/hero/getEssentialData", (ctx, hero) => new
            {
                heroData = GameState.Essentials(hero.Landed()),
                activeHeroes = hub.OnlineHeroes().Where(h => h != hero && h.World == hero.World).Select(GameState.Essentials).ToList()
            });

            Get(app, state, "/hero/equipment", (ctx, hero) => new
            {
                data = hero.Equipment.Select(i => new { type_id = i.TypeId, item_id = i.ItemGuid, hero_item_id = i.Id }).ToList()
            });

            Get(app, state, "/hero/occupations", (ctx, hero) => new
            {
                success = true,
                data = hero.Occupations.Select(o => new { id = o.Key, experience = o.Value }).ToList()
            });

            // --- baggage ---
            Get(app, state, "/baggage/info", (ctx, hero) => hero.Items.Select(i => GameState.Item(hero, i)).ToList());

            MapCamping(app, state);
            MapLocations(app, state);
            MapBaggage(app, state);
            MapMarketplace(app, state);
            MapProduction(app, state);
            MapMining(app, state);
            MapFights(app, state, hub);
            MapQuests(app, state);
        }

        /// <summary>
        /// Maps an authenticated GET whose answer is computed under the state lock.
        /// </summary>
        private static void Get(WebApplication app, GameState state, string path, Func<HttpContext, Hero, object> answer)
        {
            app.MapGet(path, (HttpContext ctx) => Answer(ctx, state, answer));
        }

        /// <summary>
        /// Maps an authenticated POST whose answer is computed under the state lock.
        /// </summary>
        private static void Post(WebApplication app, GameState state, string path, Func<HttpContext, Hero, object> answer)
        {
            app.MapPost(path, (HttpContext ctx) => Answer(ctx, state, answer));
        }

        private static IResult Answer(HttpContext ctx, GameState state, Func<HttpContext, Hero, object> answer)
        {
            lock (state)
            {
                var account = state.Authenticate(ctx.Request.Headers.Authorization.ToString());
                if (account == null) return Results.Unauthorized();
                object answered = answer(ctx, account.Hero);
                return answered as IResult ?? Json(answered);
            }
        }

        private static IResult Json(object value)
        {
            return Results.Json(value, JsonOptions);
        }

        private static string Param(HttpContext ctx, string name)
        {
            return ctx.Request.Query[name].ToString();
        }

        private static int IntParam(HttpContext ctx, string name)
        {
            return int.TryParse(Param(ctx, name), out int value) ? value : 0;
        }
    }
}
