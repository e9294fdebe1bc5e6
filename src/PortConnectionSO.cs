/*
 * Route asset between two ports, with a travel time in seconds, a cost and a minimum level that
 * defaults to 1. PortSO.GetConnections finds these routes by comparing their starting port with
 * itself.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Locations/PortConnections")]
public class PortConnectionSO : LocationSO
{
    [SerializeField] private PortSO _startingPort;
    [SerializeField] private PortSO _destinationPort;
    [SerializeField] private int _travelTimeInSeconds;
    [SerializeField] private int _cost;
    [SerializeField] private int _levelRequirement = 1;

    public PortSO GetStartingPort()
    {
        return _startingPort;
    }

    public PortSO GetDestinationPort()
    {
        return _destinationPort;
    }

    /// <summary>
    /// Uses the destination asset's object name, not its _title text.
    /// </summary>
    public string GetDestinationName()
    {
        return _destinationPort.name;
    }
    
    public int GetTravelTime()
    {
        return _travelTimeInSeconds;
    }

    public int GetCost()
    {
        return _cost;
    }

    public int GetLevelRequirement()
    {
        return _levelRequirement;
    }
    
}
