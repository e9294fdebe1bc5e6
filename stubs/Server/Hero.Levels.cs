// Stands in for the game's backend: experience and levels. Experience counts up for good; once it
// reaches xp_for_next_level the hero is a level up, and the next level lies further away.
namespace Server
{
    public partial class Hero
    {
        /// <summary>
        /// E.g. 100 experience takes a new hero to level 2, and the next level comes at 300, then 600.
        /// </summary>
        public void AddExperience(int experience)
        {
            Experience += experience;
            while (Experience >= XpForNextLevel)
            {
                Level++;
                XpForNextLevel += 100 * Level;
            }
        }
    }
}
