/*
 * Collects a hero name, email and password, checks each field when its editing ends, and posts
 * them with the earlier race_id to the registration endpoint. Each validator sets a flag and shows
 * or hides its error message, and Register sends nothing until all four flags are true. On success
 * the token and hero name go into PlayerPrefs and the parent WelcomeScreen starts play. On a
 * refusal, the reply's name and email entries decide which "taken" messages show, and a failed
 * request hides the overlay and raises a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Proyecto26;
using System.Collections.Generic;
using System;


public class RegistrationForm : MonoBehaviour
{
    

    [SerializeField]
    private Transform name;
    [SerializeField]
    private Transform mail;
    [SerializeField]
    private Transform pass;
    [SerializeField]
    private Transform passConfirm;

    [SerializeField]
    private GameObject nameTakenErrorMsg;

    [SerializeField]
    private GameObject nameInvalidErrorMsg;

    [SerializeField]
    private GameObject emailTakenErrorMsg;

    [SerializeField]
    private GameObject emailInvalidErrorMsg;

    [SerializeField]
    private GameObject passwordTooShortErrorMsg;
    [SerializeField]
    private GameObject passwordsDoNotMatchErrorMsg;
    [SerializeField]
    private GameObject titleComplete;

    [SerializeField]
    private TMP_InputField heroName;

    [SerializeField]
    private TMP_InputField nameInputField;

    [SerializeField]
    private TMP_InputField email;

    [SerializeField]
    private TMP_InputField emailInputField;

    [SerializeField]
    private TMP_InputField password;

    [SerializeField]
    private TMP_InputField passwordInputField;

    [SerializeField]
    private TMP_InputField passwordConfirmationInputField;

    [SerializeField]
    private Button registerButton;

    private RequestHelper currentRequest;

    [SerializeField]
    private int movementSpeed = 3000;

    [SerializeField]
    private AudioSource swooshSound;

    [SerializeField]
    private AudioSource explosionSound;

    [SerializeField]
    private GameObject loadingWrapper;

    [SerializeField]
    private InfoBubble infoBubble;

    /// <summary>
    /// The four flags start false and change only in the onEndEdit handlers, so a field that was
    /// never edited keeps Register blocked.
    /// </summary>
    private bool nameValid;
    private bool emailValid;
    private bool passwordValid;
    private bool passwordConfirmed;

    private bool nameAnim = false;
    private bool mailAnim = false;
    private bool passAnim = false;
    private bool passConfirmAnim = false;
    private bool submitAnim = false;

    private bool soundPlayed = false;

    void Start()
    {
        registerButton.onClick.AddListener(Register);
        swooshSound.time = 0.3f;
        explosionSound.time = 0.6f;

        // All error messages start hidden; each is later switched by its own validator or by the
        // registration reply.
        nameTakenErrorMsg.SetActive(false);
        nameInvalidErrorMsg.SetActive(false);
        emailTakenErrorMsg.SetActive(false);
        emailInvalidErrorMsg.SetActive(false);
        passwordTooShortErrorMsg.SetActive(false);
        passwordsDoNotMatchErrorMsg.SetActive(false);

        nameInputField.onEndEdit.AddListener(ValidateName);

        emailInputField.onEndEdit.AddListener(ValidateEmail);
        passwordInputField.onEndEdit.AddListener(ValidatePassword);
        passwordConfirmationInputField.onEndEdit.AddListener(ValidateConfirmPassword);
    }

    
    public void DisableLoadingWrapper() {
        loadingWrapper.SetActive(false);
    }

    private void ValidateName(string input) {
        // Without anchors, IsMatch passes any text holding two consecutive characters other than a
        // newline: "Al" and two spaces pass, while "A" and an empty field fail.
        string pattern = @".{2,}"; // At least two symbols

        if (Regex.IsMatch(input, pattern)) {
            nameInvalidErrorMsg.SetActive(false);
            nameValid = true;
        } else {
            nameInvalidErrorMsg.SetActive(true);
            nameValid = false;
        }
    }

    private void ValidateEmail(string email) {

        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        if (Regex.IsMatch(email, pattern)) {
            emailInvalidErrorMsg.SetActive(false);
            emailValid = true;
        } else {
            emailInvalidErrorMsg.SetActive(true);
            emailValid = false;
        }
    }

    private void ValidatePassword(string input) {
        // Unanchored like the name check: "abc123" passes and "abc12" fails.
        string pattern = @".{6,}"; // At least 6 symbols

        if (Regex.IsMatch(input, pattern)) {
            passwordTooShortErrorMsg.SetActive(false);
            passwordValid = true;
        } else {
            passwordTooShortErrorMsg.SetActive(true);
            passwordValid = false;
        }

        // A password changed after its confirmation is compared with it again.
        if (passwordConfirmationInputField.text != "") {
            ValidateConfirmPassword(passwordConfirmationInputField.text);
        }
    }

    /// <summary>
    /// Compares with the password field's current text; ValidatePassword runs it again when the
    /// password changes later.
    /// </summary>
    private void ValidateConfirmPassword(string input) {
        // An empty confirmation matches an empty password, but passwordValid stays false in that
        // case.
        string passwordText = passwordInputField.text;
        if (input == passwordText) {
            passwordsDoNotMatchErrorMsg.SetActive(false);
            passwordConfirmed = true;
        } else {
            passwordsDoNotMatchErrorMsg.SetActive(true);
            passwordConfirmed = false;
        }
    }

    void Update () {
    }

    private void Register(){
        // Returns silently; the visible error messages are the only feedback.
        if(!(nameValid && emailValid && passwordValid && passwordConfirmed)) {
            return;
        }

        loadingWrapper.SetActive(true);

        Debug.Log("heroName: " + heroName.text);
        Debug.Log("email: " + email.text);

        // raceId comes from PlayerPrefs as RaceChoice stored it; GetInt gives 0 if no race was
        // stored.
        currentRequest = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/auth/register",
            Params = new Dictionary<string, string> {
                { "name", heroName.text },
                { "raceId", PlayerPrefs.GetInt("race_id").ToString() },
                { "email", email.text },
                { "password", password.text }
            },
            // No debug log of the request: it would print the password among the params.
            EnableDebug = false
        };

        RestClient.Post (currentRequest)
            .Then(res => 
                {
                    Debug.Log(res.Text);
                    // The overlay is removed before the reply is read, so it is gone whether the
                    // reply accepts or refuses.
                    loadingWrapper.SetActive(false);

                    // The reply carries a boolean success and, in data, either a token or
                    // per-field error entries.
                    var response = JsonConvert.DeserializeObject<EmailRegistrationResponse>(res.Text);
                    if (response.success) {
                        Debug.Log("Registered Successfully!");
                        // These messages are cleared here on success and set on or off below on a
                        // refusal, so no message stays from an earlier reply.
                        nameTakenErrorMsg.SetActive(false);
                        emailTakenErrorMsg.SetActive(false);
                        
                        // Cache bearer token
                        PlayerPrefs.SetString("bearer_token", "Bearer " + response.data.token);
                        // The name later shown as "Logged in as" is the typed hero name, not a
                        // value from the reply.
                        PlayerPrefs.SetString("loggedInAs", heroName.text);
                        
                        // Intiate Play
                        var welcomeScreen = transform.parent.GetComponent<WelcomeScreen>();
                        welcomeScreen.Play();
                        
                    } else {
                        Debug.Log("Not Registered. Error: ");
                        // A non-null name or email entry in data marks that field as refused; a
                        // refusal with both entries null shows no message.
                        if (response.data.name != null) {
                            Debug.Log(response.data.name.ToString());
                            nameTakenErrorMsg.SetActive(true);
                        } else {
                            nameTakenErrorMsg.SetActive(false);
                        }

                        if (response.data.email != null) {
                            Debug.Log(response.data.email.ToString());
                            emailTakenErrorMsg.SetActive(true);
                        } else {
                            emailTakenErrorMsg.SetActive(false);
                        }
                    }
                    

                }
            )
            .Catch(err => 
                {
                    Debug.Log(err.Message);
                    // Only a failed request reaches here; a refusal is handled in Then and leaves
                    // the bubble alone.
                    loadingWrapper.SetActive(false);
                    infoBubble.ShowWarning("Registration failed.\nPlease try again.");
                }
            );
    }

    private System.Collections.IEnumerator PlayInASec() {
        Debug.Log("Play In A Sec...");
        yield return new WaitForSeconds(1);
        Debug.Log("Playing Now!");
        this.gameObject.transform.parent.GetComponent<WelcomeScreen>().Play();
    }
}
