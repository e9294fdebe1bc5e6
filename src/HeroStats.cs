/*
 * Holds the hero's full data record in a single shared instance and notifies listeners through
 * OnHeroDataUpdated after most changes. Nothing is loaded on construction. The record stays null
 * until SetFullData, RefreshFromAPI or a setter that creates an empty record fills it, and most
 * getters dereference it without a check. Experience gains go through AddExp, which detects the
 * crossing of the level threshold, raises OnHeroLevelUp and then refetches the full record so that
 * level and threshold come from the server. The shop and marketplace flags are kept outside the
 * record and survive its replacement.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class HeroStats 
{
    private HeroFullData _data;
    private bool _heroIsInShop;
    private bool _heroIsInMarketplace;
    // Declare the delegate
    public delegate void HeroDataUpdate();
    public delegate void HeroLevelUp(int level);

    // Declare the event
    public static event HeroDataUpdate OnHeroDataUpdated;
    public static event HeroLevelUp OnHeroLevelUp;

    // Instance to singleton
    private static readonly HeroStats _instance;
    
    // Static constructor to tell C# compiler not to mark type as beforefieldinit
    static HeroStats()
    {
        _instance = new HeroStats();
    }

    private HeroStats()
    {
    }
    
    // Singleton HeroStats instance
    public static HeroStats Instance
    {
        get
        {
            return _instance;
        }
    }
    
    /// <summary>
    /// Replaces the record without raising OnHeroDataUpdated; SetFullDataAndNotify is the variant
    /// that makes listeners redraw.
    /// </summary>
    public void SetFullData(HeroFullData heroFullData)
    {
        _data = heroFullData;
    }

    public void SetFullDataAndNotify(HeroFullData heroFullData)
    {
        _data = heroFullData;
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    /// <summary>
    /// Copies only the listed fields; fields not copied, such as name, id and xp_for_next_level,
    /// keep their earlier values, or their defaults when the record was just created.
    /// </summary>
    public void updateDataWithEssentials(HeroEssentials heroDataToUpdate)
    {
        if (_data == null)
        {
            _data = new HeroFullData();
        }

        _data.world = heroDataToUpdate.world;
        _data.gold = heroDataToUpdate.gold;
        _data.race_id = heroDataToUpdate.race_id;
        _data.level = heroDataToUpdate.level;
        _data.experience = heroDataToUpdate.experience;
        _data.x = heroDataToUpdate.x;
        _data.y = heroDataToUpdate.y;
        _data.baggage_taken = heroDataToUpdate.baggage_taken;
        _data.baggage_max = heroDataToUpdate.baggage_max;
        _data.baggage_extra = heroDataToUpdate.baggage_extra;
        _data.stamina = heroDataToUpdate.stamina;
        _data.health = heroDataToUpdate.health;
        _data.mana = heroDataToUpdate.mana;
        _data.energy = heroDataToUpdate.energy;
        _data.occupied_with = heroDataToUpdate.occupied_with;
        _data.occupation_start = heroDataToUpdate.occupation_start;
        _data.occupation_finish = heroDataToUpdate.occupation_finish;
        
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    /// <summary>
    /// Reflects over public properties through TypeDescriptor; a name that matches no property
    /// changes nothing, yet the event still fires. Experience set this way skips the level-up check
    /// in AddExp.
    /// </summary>
    public void updateNumericStat(string statName, int statValue)
    {
        // for example: updateStat("experience", heroDataToUpdate.experience);
        foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(_data))
        {
            if (descriptor.Name == statName)
            {
                descriptor.SetValue(_data, statValue);
            }
        }
        
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    public void incrementNumericStat(string statName, int statIncrement)
    {
        // Experience goes through AddExp so that the level-up check and the first-XP tutorial run.
        if (statName == "experience")
        {
            AddExp(statIncrement);
            return;
        }
        
        // GetProperty returns null for an unknown name, so this line throws; the unboxing cast
        // needs the property to be an int.
        int newValue = (int)_data.GetType().GetProperty(statName).GetValue(_data, null) + statIncrement;
        _data.GetType().GetProperty(statName).SetValue(_data, newValue);

        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    /// <summary>
    /// Takes absolute values from the server, replacing the stored ones rather than adding to them;
    /// _data must already exist.
    /// </summary>
    public void updateStats(HeroDataToUpdate heroDataToUpdate)
    {
        _data.stamina = heroDataToUpdate.stamina;
        _data.health = heroDataToUpdate.health;
        _data.mana = heroDataToUpdate.mana;
        _data.gold = heroDataToUpdate.gold;
        _data.baggage_taken = heroDataToUpdate.baggage_taken;
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    public void AddExp(int expGained)
    {
        // First experience ever gained shows the matching tutorial
        if (_data.experience == 0 && expGained > 0)
        {
            Debug.Log("[HeroStats] First XP gained - triggering FirstXP tutorial");
            if (TutorialManager.Instance != null)
            {
                TutorialManager.Instance.CheckAndShowTutorial("FirstXP");
            }
        }

        _data.experience += expGained;
        Debug.Log("Adding exp: " + expGained);

        // Level up logic: only the gain that crosses the threshold levels up, as the level and the
        // threshold stay stale until the server refresh returns.
        if (_data.experience >= _data.xp_for_next_level && _data.experience - expGained < _data.xp_for_next_level)
        {
            // Example: with threshold 100 and experience 90, a gain of 15 gives 105, which reaches
            // 100 while 90 did not, so the hero levels up; a further gain of 5 goes from 105 to
            // 110 and does not level up again.
            heroLevelUp();
        }
        
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }

    public void DecreaseGold(int goldSpent)
    {
        // No lower bound is applied, so spending more than is held leaves gold negative.
        _data.gold = _data.gold - goldSpent;
        // Notify all listeners that hero data has been updated
        OnHeroDataUpdated?.Invoke();
    }
    
    private void heroLevelUp()
    {
        // Computed only for the event and the log; the record's level changes when the refetch
        // started below returns.
        int newLevel = _data.level + 1;
        Debug.Log("Gained new Hero level: " + newLevel);

        // Trigger OnHeroLevelUp event
        OnHeroLevelUp?.Invoke(newLevel);
        
        // Play level up sound
        AdHocSoundPlayer.Instance.PlayLevelUp();
        
        getFullDataFromAPI();
    }

    private void getFullDataFromAPI()
    {
        RefreshFromAPI();
    }

    public void RefreshFromAPI()
    {
        // fetch hero data from API:
        RestClient.DefaultRequestHeaders["Authorization"] = PlayerPrefs.GetString("bearer_token");
        // The Then callback runs only on success, and it replaces the whole record with the
        // reply's heroData.
        RestClient.Get(Globals.apiBasePath + "/hero/getFullData").Then(res => {
            Debug.Log("HeroStats.RefreshFromAPI: " + res.Text);
            // Update HeroStats
            _data = JsonConvert.DeserializeObject<HeroFullDataResponse>(res.Text).heroData;
            Debug.Log("printFullStats:" + printFullStats());
            OnHeroDataUpdated?.Invoke();
        });
    }

    public string GetName()
    {
        // Unlike most getters this one checks for null, falling back to "Hero" when there is no
        // record or no name.
        return _data?.name ?? "Hero";
    }
    
    public string printStats()
    {
        return  "<b>" + _data.name + "</b> (ID: " + _data.id + "), " +
                            "lvl " + _data.level + ", " +
                            "stamina: " + _data.stamina + ", " +
                            "health: " + _data.health + ", " +
                            "mana: " + _data.mana + ", " +
                            "gold: " + _data.gold + ", " +
                            "XP: " + _data.experience + " / " + _data.xp_for_next_level;
    }
    
    public string printFullStats()
    {
        return "name: " + _data.name + ", " +
               "race: " + _data.race_name + ", " +
               "profession: " + _data.profession_name + ", " +
               "attribute points: " + _data.skill_points;

    }

    public string printInventoryCount()
    {
        // Capacity is baggage_max plus baggage_extra; for example, 12 taken with max 15 and extra
        // 5 shows "12 / 20".
        return _data.baggage_taken + " / " + (_data.baggage_max + _data.baggage_extra);
    }

    public HeroFullData GetData()
    {
        if (_data == null)
        {
            Debug.LogWarning("[HeroStats.GetData] _data is null, initializing new HeroFullData");
            // Stores an empty record instead of returning null, so later calls see that record
            // rather than null.
            _data = new HeroFullData();
        }
        return _data;
    }
    
    public int GetID()
    {
        return _data.id;
    }
    
    public int GetSkillPoints()
    {
        return _data.skill_points;
    }
    
    public int GetWisdomPoints()
    {
        return _data.wisdom_points;
    }
    public void SetOccupiedWith(string occupiedWith)
    {
        _data.occupied_with = occupiedWith;
    }

    public string GetOccupiedWith()
    {
        return _data.occupied_with;
    }

    public void SetCurrentWorldId(int worldId)
    {
        // Initialize _data if null (happens when the world is set before full data loads)
        if (_data == null)
        {
            // Lets the world be set before full data arrives; this record is replaced when full
            // data is later set or fetched.
            _data = new HeroFullData();
        }
        Debug.Log($"[HeroStats.SetCurrentWorldId] Setting world from {_data.world} to {worldId}");
        _data.world = worldId;
    }

    public int GetCurrentWorldId()
    {
        if (_data == null)
        {
            Debug.LogWarning("[HeroStats.GetCurrentWorldId] _data is null, returning 0");
            // Zero stands for no record held yet.
            return 0;
        }
        return _data.world;
    }

    public int GetLevel()
    {
        return _data.level;
    }

    public bool HasHealth()
    {
        return _data.health > 0;
    }
    
    public bool HasStamina()
    {
        return _data.stamina > 0;
    }
    
    public Vector2 GetPosition()
    {
        return new Vector2(_data.x, _data.y);
    }
    
    public void SetPosition(int x, int y)
    {
        if (_data == null)
        {
            _data = new HeroFullData();
        }
        _data.x = x;
        _data.y = y;
    }

    public void SetHeroIsInShop(bool isInShop)
    {
        // Kept outside the record, so it survives SetFullData and RefreshFromAPI.
        _heroIsInShop = isInShop;
    }
    
    public bool GetHeroIsInShop()
    {
        return _heroIsInShop;
    }
    
    public void SetHeroIsInMarketplace(bool isInMarketplace)
    {
        _heroIsInMarketplace = isInMarketplace;
    }
    
    public bool GetHeroIsInMarketplace()
    {
        return _heroIsInMarketplace;
    }
    
    /// <summary>
    /// Raises the event without changing any data, for callers that edited the record returned by
    /// GetData directly.
    /// </summary>
    public void TriggerHeroStatsUpdate()
    {
        OnHeroDataUpdated?.Invoke();
    }
    
}
