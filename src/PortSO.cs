/*
 * Port location asset tied to a WorldName. GetConnections loads every PortConnectionSO from one
 * Resources folder and keeps those that start at this port.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Locations/Ports")]
public class PortSO : LocationSO
{
    [SerializeField] private WorldName _world;

    public WorldName GetWorldName()
    {
        return _world;
    }
    
    public List<PortConnectionSO> GetConnections()
    {
        // Load all PortConnectionSO from Resources and filter by starting port
        PortConnectionSO[] allConnections = Resources.LoadAll<PortConnectionSO>("ScriptableObjects/Locations/Port Connections");
        List<PortConnectionSO> connections = new List<PortConnectionSO>();
        
        foreach (PortConnectionSO connection in allConnections)
        {
            // Compares asset references, so routes run one way only; the trip back needs its own
            // connection asset.
            if (connection.GetStartingPort() == this)
            {
                connections.Add(connection);
            }
        }
        
        return connections;
    }
}
