/*
 * Shows a port's panel and the routes leaving it. loadLocation turns the panel on, fills in the
 * port's name and description, and replaces the old connection rows with one PortConnection row
 * per connection of the port. It then picks a tutorial based on the hero's level. Start wires the
 * close button, and hiding simply deactivates the whole GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Port UI controller that displays port information and available connections
/// </summary>
public class PortCtrl : MonoBehaviour
{

    [SerializeField] Transform _portConnectionsWrapper;
    [SerializeField] Transform _title;
    [SerializeField] Transform _description;

    [SerializeField] PortConnection _portConnectionPrefab;

    PortSO _portSO;

    void Start()
    {
        gameObject.transform.Find("Top Bar/CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(HidePanel);
        HidePanel();
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public void loadLocation(Port foundLocation)
    {
        _portSO = foundLocation.PortLocationSO;

        Debug.Log("GetWorldName: " + _portSO.GetWorldName());

        gameObject.SetActive(true);

        _title.GetComponent<TextMeshProUGUI>().text = _portSO.name;
        _description.GetComponent<TextMeshProUGUI>().text = _portSO.GetDescription();

        // Destroy is deferred to the end of the frame, so the old rows still sit under the wrapper
        // while the new ones are added.
        ClearAllConnections();
        var allConnections = _portSO.GetConnections();
        foreach (var conn in allConnections)
        {
            PortConnection portConnection = Instantiate(_portConnectionPrefab, _portConnectionsWrapper);
            portConnection.loadConnectionData(conn);
        }

        // Check if hero can use any connections and show tutorial if needed
        if (HeroStats.Instance != null)
        {
            int heroLevel = HeroStats.Instance.GetData().level;
            // Show locked message if no connections are available based on hero level
            bool hasAvailableConnection = allConnections.Exists(c => heroLevel >= c.GetLevelRequirement());
            if (!hasAvailableConnection)
            {
                TutorialManager.Instance?.CheckAndShowTutorial("LocationLocked");
                Debug.Log($"[PortCtrl] Hero level {heroLevel} too low for all port connections. Showing LocationLocked tutorial.");
            }
            else if (TutorialManager.Instance != null)
            {
                TutorialManager.Instance.CheckAndShowTutorial("PortTravel");
            }
        }
    }

    private void ClearAllConnections()
    {
        foreach (Transform child in _portConnectionsWrapper)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

}
