using UnityEngine;

/// <summary>
/// A bank; opening it shows the bank panel.
/// </summary>
public class Bank : Location
{
    public override void loadLocation()
    {
        // The panel hides itself by deactivating, so inactive objects are searched too.
        FindObjectOfType<BankCtrl>(true).loadBank(this);
    }
}
