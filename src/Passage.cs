using UnityEngine;

/// <summary>
/// A way to another world or another place in the same one; opening it shows the passage panel.
/// </summary>
public class Passage : Location
{
    public PassageSO PassageLocationSO => locationSO as PassageSO;

    public override void loadLocation()
    {
        FindObjectOfType<PassageCtrl>(true).loadLocation(this);
    }
}
