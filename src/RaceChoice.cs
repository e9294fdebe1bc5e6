/*
 * Tracks which race the player picked and shows only that race's description. On submit it maps
 * the race name to a numeric id, stores it as race_id in PlayerPrefs, and then hands off to guest
 * or email registration according to the AsGuest flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class RaceChoice : MonoBehaviour
{
    private string _chosenRace;

    [SerializeField]
    private Button submitButton;

    [SerializeField]
    private Transform _raceDescriptions;

    void Start()
    {
        submitButton.onClick.AddListener(submitRaceChoice);
    }

    public void RaceChosen(string raceName)
    {
        Debug.Log("Clicked race: " + raceName);

        // Disable all existing descriptions
        foreach(Transform child in _raceDescriptions) {
            child.gameObject.SetActive(false);
        }

        // Enable the chosen race description
        _raceDescriptions.Find(raceName).gameObject.SetActive(true);

        _chosenRace = raceName;
    }

    private void submitRaceChoice() {
        Debug.Log("Chosen race: " + _chosenRace);


        // Names come from the clicked object's name through RaceChoiceRace. Before any pick,
        // _chosenRace is null and maps to 0 like any unknown name, so submit then does nothing.
        int raceId = _chosenRace switch
        {
            "Halfling" => 1,
            "Elf" => 2,
            "Human" => 3,
            "Dwarf" => 4,
            "Ogre" => 5,
            "Vampire" => 6,
            _ => 0
        };

        if (raceId > 0) {
            PlayerPrefs.SetInt("race_id", raceId);
            var welcomeScreen = GetComponentInParent<WelcomeScreen>();
            if (welcomeScreen != null) {
                if (PlayerPrefs.GetInt("AsGuest") == 1) {
                    welcomeScreen.GuestRegistration();
                } else {
                    welcomeScreen.OpenRegistrationForm();
                }
            }
        }
    }
}
