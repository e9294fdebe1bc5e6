using UnityEngine;

/// <summary>
/// A harbour; opening it shows the port panel with its sea connections.
/// </summary>
public class Port : Location
{
    public PortSO PortLocationSO => locationSO as PortSO;

    public override void loadLocation()
    {
        // The panel hides itself by deactivating, so inactive objects are searched too.
        FindObjectOfType<PortCtrl>(true).loadLocation(this);
    }
}
