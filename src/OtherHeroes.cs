/*
 * Keeps a process-wide registry of other heroes through an eagerly created singleton: a list of
 * HeroDynamic entries that callers add to and remove from, and a HeroEssentials list stored by
 * reference.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class OtherHeroes
{
    private List<HeroEssentials> heroesEssentials;
    
    private List<HeroDynamic> heroes;

    private static readonly OtherHeroes instance = new OtherHeroes();

    private OtherHeroes()
    {
        heroes = new List<HeroDynamic>();
    }

    public static OtherHeroes Instance
    {
        get { return instance; }
    }
    
    public void PopulateHeroesEssentials(List<HeroEssentials> heroesEssentials)
    {
        // The caller's list is kept, not copied, so ClearHeroes later empties that same list.
        this.heroesEssentials = heroesEssentials;
    }
    
    public List<HeroEssentials> GetHeroesEssentials()
    {
        return heroesEssentials;
    }

    public void AddHero(HeroDynamic hero)
    {
        heroes.Add(hero);
    }

    public void RemoveHero(HeroDynamic hero)
    {
        heroes.Remove(hero);
    }

    /// <summary>
    /// Returns the live list, so changes by the caller change the registry.
    /// </summary>
    public List<HeroDynamic> GetHeroes()
    {
        return heroes;
    }

    public HeroDynamic GetHeroById(int id)
    {
        // Linear scan returning the first hero with a matching id, or null.
        foreach (HeroDynamic hero in heroes)
        {
            if (hero.GetId() == id)
            {
                return hero;
            }
        }
        return null;
    }
    
    public bool HeroIdExists(int id)
    {
        foreach (HeroDynamic hero in heroes)
        {
            if (hero.GetId() == id)
            {
                return true;
            }
        }
        return false;
    }

    public void ClearHeroes() {
        heroes.Clear();
        
        if (heroesEssentials != null) {
            heroesEssentials.Clear();
        }
    }
}
