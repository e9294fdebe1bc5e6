using UnityEngine;
using UnityEngine.UI;
using Proyecto26;
using Newtonsoft.Json;

/// <summary>
/// Panel for camping; shows itself when the hero is already camping and calls the server to start
/// or stop.
/// </summary>
public class Camp : MonoBehaviour
{
    [SerializeField] private Button stopCampingButton;

    HeroStats _heroStats;
    CanvasGroup _canvasGroup;

    void Awake()
    {
        Debug.Log("Camp -> Awake");
        _heroStats = HeroStats.Instance;
    }

    void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        stopCampingButton.onClick.AddListener(StopCamping);
        if (_heroStats.GetOccupiedWith() == "camping")
        {
            // Restores the camping panel when a session already in camping state is loaded.
            UIHelper.Show(_canvasGroup);
        }

        Debug.Log("Camp started");
    }

    public void StartCamping()
    {
        Debug.Log("StartCamping");
        // The panel is shown before the server replies and hidden again if the request fails.
        UIHelper.Show(_canvasGroup);

        // start camping with the API
        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/hero-actions/start-camping",
            EnableDebug = true
        };

        RestClient.Post(request).Then(res =>
        {
            // success codepath
            Debug.Log(res.Text);
            // remove custom headers
            RestClient.ClearDefaultParams();
        }).Catch(err =>
        {
            // error codepath
            Debug.Log(err.Message);
            UIHelper.Hide(_canvasGroup);
        });
    }

    void StopCamping()
    {
        Debug.Log("StopCamping");

        // The panel is hidden immediately, and shown again only if the request fails.
        UIHelper.Hide(_canvasGroup);

        // stop camping with the API
        var request = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/hero-actions/stop-camping",
            EnableDebug = true
        };

        RestClient.Post(request).Then(res =>
        {
            // success codepath
            Debug.Log(res.Text);
            var data = JsonConvert.DeserializeObject<StopCampingResponse>(res.Text);
            // Health and stamina are updated only when the server reports success; otherwise the
            // message is shown in a warning bubble.
            if (data.success == true)
            {
                HeroStats.Instance.updateNumericStat("health", data.health);
                HeroStats.Instance.updateNumericStat("stamina", data.stamina);
            }
            else
            {
                Debug.Log("Error: " + data.message);
                UIManager.Instance.ShowWarningBubble("Couldn't stop camping...\nError: " + data.message);
            }

            // remove custom headers
            RestClient.ClearDefaultParams();
        }).Catch(err =>
        {
            // error codepath
            Debug.Log(err.Message);
            UIHelper.Show(_canvasGroup);
        });
    }

    void Update()
    {

    }
}
