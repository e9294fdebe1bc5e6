/*
 * Keeps the hero's experience per occupation, keyed by occupation id, in a single shared instance
 * loaded once from the server when it is created. A successful reply fills the dictionary and
 * raises OnOccupationUpdated; a reply without success only logs an error and leaves the dictionary
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class HeroOccupations {
    private static readonly HeroOccupations instance;
    private Dictionary<string, int> occupations = new Dictionary<string, int>();

    // Declare the delegate
    public delegate void OccupationUpdate();

    // Declare the event
    public static event OccupationUpdate OnOccupationUpdated;

    // Explicit static constructor to tell C# compiler
    // not to mark type as beforefieldinit
    static HeroOccupations()
    {
        instance = new HeroOccupations();
    }

    private HeroOccupations()
    {
        LoadHeroOccupations();
    }

    public static HeroOccupations Instance
    {
        get
        {
            return instance;
        }
    }

    private void LoadHeroOccupations()
    {
        RestClient.Get(Globals.apiBasePath + "/hero/occupations").Then(res => {
           
            var response = JsonConvert.DeserializeObject<HeroOccupationsResponse>(res.Text);
            if (response.success)
            {
                foreach (var occupation in response.data)
                {
                    // Added on top of whatever is already held, so a duplicate id throws.
                    occupations.Add(occupation.id, occupation.experience );
                }
                
                // Yield event:
                OnOccupationUpdated?.Invoke();
            }
            else
            {
                Debug.LogError("Could not load occupations from API");
            }

        });
    }

    public Dictionary<string, int> getAllOccupations()
    {
        return occupations;
    }

    public void increaseOccupation(string id, int incrValue)
    {
        // Throws KeyNotFoundException for an id that is absent from the map, and raises no update
        // event.
        occupations[id] += incrValue;
    }

    public int getOccupationExp(string id)
    {
        // Throws KeyNotFoundException for unknown ids rather than returning zero.
        return occupations[id];
    }

    public void setOccupationExp(string id, int exp)
    {
        Debug.Log("1.5");
        // Values of zero or below are ignored; otherwise the indexer stores the value and adds the
        // id if it is new.
        if (exp <= 0) return;
        occupations[id] = exp;
        OnOccupationUpdated?.Invoke();
    }

}
