using TMPro;
using UnityEngine;

/// <summary>
/// Popup that shows a one-time hint. Used by both tutorial prefabs (full and small); it closes
/// through the base close button, which lets PopupManager open the next queued popup.
/// </summary>
public class TutorialPopup : Popup
{
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _description;

    public void Initialize(string title, string description)
    {
        _title.text = title;
        _description.text = description;

        base.Initialize();
    }
}
