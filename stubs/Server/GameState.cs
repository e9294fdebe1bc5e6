// Stands in for the game's backend: accounts, heroes and their items, kept in memory. Callers lock
// the GameState object around every read and change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Server
{
    public class Account
    {
        public string Email;
        public string Password;
        public Hero Hero;
    }

    public partial class Hero
    {
        public int Id;
        public string Name;
        public int RaceId;
        public int Level = 1;
        public int Experience;
        public int XpForNextLevel = 100;
        public int SkillPoints;
        public int WisdomPoints = 3;
        public int Gold = 100;
        public int MM;
        public int World = GameState.StartWorld;
        public int X = GameState.StartX;
        public int Y = GameState.StartY;
        public string Facing = "right";
        public int Health = 100, MaxHealth = 100;
        public int Stamina = 100, MaxStamina = 100;
        public int Mana = 50, MaxMana = 50;
        public int Energy = 100;
        public int BaggageMax = 50;
        public int BaggageExtra;
        public string OccupiedWith = "";
        public int OccupationStart;
        public int OccupationFinish;
        public List<HeroItem> Items = new List<HeroItem>();
        /// <summary>
        /// Worn items, out of the baggage.
        /// </summary>
        public List<HeroItem> Equipment = new List<HeroItem>();
        /// <summary>
        /// Occupation guid -> experience; none learned yet.
        /// </summary>
        public Dictionary<string, int> Occupations = new Dictionary<string, int>();
        /// <summary>
        /// The quests the hero took, in progress or completed.
        /// </summary>
        public List<QuestProgress> Quests = new List<QuestProgress>();

        public int BaggageTaken => Items.Sum(item => item.Quantity);
        public string State => Health <= 0 || Stamina <= 0 ? "dead" : "idle";
    }

    /// <summary>
    /// One stack of an item in a hero's baggage.
    /// </summary>
    public class HeroItem
    {
        public int Id;
        public string ItemGuid;
        public int Quantity;
        public int? Durability;
        /// <summary>
        /// The equipment type (18..36) when worn.
        /// </summary>
        public int TypeId;
    }

    public class QuestProgress
    {
        public int Id;
        public string QuestId;
        public string Title;
        public string Status;
        public int Step;
        public string ObjectiveProgress;
        /// <summary>
        /// Whether the items of the step's Bring objectives were taken.
        /// </summary>
        public bool Delivered;
    }

    public partial class GameState
    {
        /// <summary>
        /// New heroes start in South Yobos on tile (4, 4).
        /// </summary>
        public const int StartWorld = 4, StartX = 4, StartY = 4;
        public static readonly string[] RaceNames = { "", "Halfling", "Elf", "Human", "Dwarf", "Ogre", "Vampire" };
        /// <summary>
        /// What a new hero carries: item asset name and quantity.
        /// </summary>
        private static readonly (string name, int quantity)[] StartingItems =
            { ("Short Sword", 1), ("Leather Armour", 1), ("Bread", 3), ("Health Potion", 2), ("Pickaxe", 1), ("Copper Ore", 2) };

        public readonly Catalog Catalog;
        /// <summary>
        /// The game clock counts from here (one real second is one game minute).
        /// </summary>
        public DateTime StartTime = DateTime.UtcNow;
        public readonly List<Account> Accounts = new List<Account>();
        private readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        private int nextHeroId = 1;
        private int nextHeroItemId = 1;

        public GameState(Catalog catalog)
        {
            Catalog = catalog;
        }

        public bool NameTaken(string name)
        {
            return Accounts.Any(a => string.Equals(a.Hero.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool EmailTaken(string email)
        {
            return Accounts.Any(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates the account and its hero, with the starting items. email and password are null
        /// for a guest.
        /// </summary>
        public Account CreateAccount(string name, int raceId, string email, string password)
        {
            var hero = new Hero { Id = nextHeroId++, Name = name, RaceId = raceId };
            foreach (var (itemName, quantity) in StartingItems)
            {
                var item = Catalog.ItemsByName[itemName];
                hero.Items.Add(new HeroItem { Id = nextHeroItemId++, ItemGuid = item.Guid, Quantity = quantity, Durability = item.Durability });
            }
            var account = new Account { Email = email, Password = password, Hero = hero };
            Accounts.Add(account);
            return account;
        }

        public Account FindLogin(string email, string password)
        {
            return Accounts.FirstOrDefault(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);
        }

        public string NewToken(Account account)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            tokens[token] = account;
            return token;
        }

        /// <summary>
        /// The account of an "Authorization: Bearer token" header, or null.
        /// </summary>
        public Account Authenticate(string authorization)
        {
            const string prefix = "Bearer ";
            if (authorization == null || !authorization.StartsWith(prefix)) return null;
            return tokens.GetValueOrDefault(authorization.Substring(prefix.Length).Trim());
        }

        // --- JSON shapes (names as the client's classes read them) ---

        public static object FullData(Hero h)
        {
            return new
            {
                id = h.Id, name = h.Name, race_id = h.RaceId,
                race_name = h.RaceId >= 1 && h.RaceId < RaceNames.Length ? RaceNames[h.RaceId] : "",
                profession_name = "",
                level = h.Level, experience = h.Experience, xp_for_next_level = h.XpForNextLevel,
                skill_points = h.SkillPoints, wisdom_points = h.WisdomPoints,
                gold = h.Gold, MM = h.MM, world = h.World, x = h.X, y = h.Y,
                health = h.Health, stamina = h.Stamina, mana = h.Mana, energy = h.Energy,
                baggage_taken = h.BaggageTaken, baggage_max = h.BaggageMax, baggage_extra = h.BaggageExtra,
                occupied_with = h.OccupiedWith, occupation_start = h.OccupationStart, occupation_finish = h.OccupationFinish
            };
        }

        public static object Essentials(Hero h)
        {
            return new
            {
                id = h.Id, name = h.Name, race_id = h.RaceId, level = h.Level, experience = h.Experience, gold = h.Gold,
                world = h.World, x = h.X, y = h.Y,
                health = h.Health, stamina = h.Stamina, mana = h.Mana, energy = h.Energy,
                baggage_taken = h.BaggageTaken, baggage_max = h.BaggageMax, baggage_extra = h.BaggageExtra,
                occupied_with = h.OccupiedWith, occupation_start = h.OccupationStart, occupation_finish = h.OccupationFinish,
                facing = h.Facing, state = h.State,
                step_init = (string)null, previous_position = (string)null, path = (string)null
            };
        }

        public static object Item(Hero h, HeroItem i)
        {
            return new { hero_item_id = i.Id, hero_id = h.Id, item_id = i.ItemGuid, quantity = i.Quantity, price = 0, durability = i.Durability };
        }
    }
}
