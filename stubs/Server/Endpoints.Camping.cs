// Stands in for the game's backend: camping, which brings back health and stamina with the time camped.
using System;
using Microsoft.AspNetCore.Builder;

namespace Server
{
    public static partial class Endpoints
    {
        /// <summary>
        /// Camping gives back one point of health and one of stamina for every this many seconds.
        /// </summary>
        public const int CampingSecondsPerPoint = 5;

        private static void MapCamping(WebApplication app, GameState state)
        {
            Post(app, state, "/hero-actions/start-camping", (ctx, hero) =>
            {
                if (hero.OccupiedWith != "camping")
                {
                    hero.OccupiedWith = "camping";
                    hero.OccupationStart = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                return new { success = true };
            });

            Post(app, state, "/hero-actions/stop-camping", (ctx, hero) =>
            {
                if (hero.OccupiedWith != "camping")
                {
                    return new { success = false, health = hero.Health, stamina = hero.Stamina, message = "You are not camping." };
                }
                int points = ((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - hero.OccupationStart) / CampingSecondsPerPoint;
                hero.Health = Math.Min(hero.MaxHealth, hero.Health + points);
                hero.Stamina = Math.Min(hero.MaxStamina, hero.Stamina + points);
                hero.OccupiedWith = "";
                hero.OccupationStart = 0;
                return new { success = true, health = hero.Health, stamina = hero.Stamina, message = "" };
            });
        }
    }
}
