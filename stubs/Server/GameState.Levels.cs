// Stands in for the game's backend: the hero's level, raised by experience.
namespace Server
{
    public partial class Hero
    {
        /// <summary>
        /// Adds experience. Reaching XpForNextLevel raises the level, and the next threshold lies 100
        /// times the new level further on (100, 300, 600, ...). True when the level rose.
        /// </summary>
        public bool GainExperience(int xp)
        {
            Experience += xp;
            bool levelUp = false;
            while (Experience >= XpForNextLevel)
            {
                Level++;
                XpForNextLevel += 100 * Level;
                levelUp = true;
            }
            return levelUp;
        }
    }
}
