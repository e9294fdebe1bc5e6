/*
 * Fills the level-up popup's description and level text, then calls Popup.Initialize to start the
 * scale-in from zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LevelUpPopup : Popup
{
    [SerializeField]
    private TextMeshProUGUI _description;

    [SerializeField]
    private TextMeshProUGUI _level;

    public void Initialize( string description, string extraInfo )
    {
        _description.text = description;
        _level.text = extraInfo;
        Initialize( );
    }
}
