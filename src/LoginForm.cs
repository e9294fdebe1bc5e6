/*
 * Sends the entered email and password as a POST to the login endpoint. On a "success" status it
 * stores the returned token and user name in PlayerPrefs and asks the WelcomeScreen on the parent
 * object to start play. A loading overlay covers the form while the request runs, and
 * WelcomeScreen clears it through DisableLoadingWrapper when the form is reopened.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using Proyecto26;
using System.Collections.Generic;
using System;


public class LoginForm : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField email;

    [SerializeField]
    private TMP_InputField password;

    [SerializeField]
    private Button loginButton;

    [SerializeField]
    private GameObject loadingWrapper;

    [SerializeField]
    private InfoBubble infoBubble;

    private RequestHelper currentRequest;

    void Start()
    {
        loginButton.onClick.AddListener(Login);
    }

    public void DisableLoadingWrapper(){
        loadingWrapper.SetActive(false);
    }

    void Login()
    {
        // The loading overlay is hidden again on a response and on a failed request, which the
        // info bubble also tells the player.
        loadingWrapper.SetActive(true);

        Debug.Log("email: " + email.text);

        currentRequest = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/auth/login",
            Params = new Dictionary<string, string> {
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
                    loadingWrapper.SetActive(false);

                    // The token is saved with a "Bearer " prefix, so WelcomeScreen.Play can put
                    // the stored string straight into the Authorization header.
                    var response = JsonConvert.DeserializeObject<EmailLoginResponse>(res.Text);
                    
                    // A reply other than "success" only writes a log line; the overlay is already
                    // hidden and the fields keep their text for another try.
                    if (response.status == "success") {
                        Debug.Log("Login Successful!");

                        // Cache bearer token
                        PlayerPrefs.SetString("bearer_token", "Bearer " + response.data.access_token);
                        PlayerPrefs.SetString("loggedInAs", response.data.user_name);

                        // Intiate Play
                        var welcomeScreen = gameObject.transform.parent.GetComponent<WelcomeScreen>();
                        // The WelcomeScreen must sit on this object's direct parent; Play starts
                        // the loader and the hero-data request.
                        welcomeScreen.Play();

                    } else {
                        Debug.Log("Not Logged In. Error: ");
                    }
                }
            )
            .Catch(err => 
                {
                    Debug.Log(err.Message);
                    loadingWrapper.SetActive(false);
                    infoBubble.ShowWarning("Logging in failed.\nPlease try again.");
                }
            );
    }
}
