using JetBrains.Annotations;
using UnityEngine.Events;

/// <summary>
/// Holds the arguments of one queued popup or modal until it can be shown. Its meaning depends on
/// the popup type.
/// </summary>
public class QueuedPopup
{
    public PopupType _popupType { get; private set; }

    /// <summary>
    /// subscriber that is waiting for the action
    /// sender that send the data
    /// </summary>
    [CanBeNull]
    public UnityAction<object, object> _onConfirmAction { get; private set; }

    /// <summary>
    /// subscriber that is waiting for the action
    /// sender that send the data
    /// </summary>
    [CanBeNull]
    public UnityAction<object, object> _onRejectAction { get; private set; }

    public string _title { get; private set; }

    public string _description { get; private set; }

    /// <summary>
    /// Type depends on the popup: a string for LevelUp, YesNo and ActionSmall, an int for Quantity,
    /// QuestRewardData for QuestComplete, otherwise null.
    /// </summary>
    public object _extraInfo { get; private set; }

    public QueuedPopup(
        PopupType popupType,
        string title,
        string description,
        object extraInfo,
        [CanBeNull] UnityAction<object, object> onConfirmAction,
        [CanBeNull] UnityAction<object, object> onRejectAction = null )
    {
        _popupType = popupType;
        _onConfirmAction = onConfirmAction;
        _onRejectAction = onRejectAction;

        _title = title;
        _description = description;
        _extraInfo = extraInfo;
    }
}
