/*
 * Shows at most one popup or modal at a time. Each Add method packs its arguments into a
 * QueuedPopup, which opens at once when nothing is showing and otherwise waits in first-in,
 * first-out order. openPopup instantiates the prefab for the entry's type under this transform and
 * passes the stored fields on, casting the extra-info object to what that type expects. The static
 * close events of Popup and Modal drive the queue, so it only advances while this component is
 * enabled and subscribed.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;

public class PopupManager : MonoBehaviour
{
    [SerializeField]
    private GenericPopup _genericPopupPrefab;

    [SerializeField]
    private GenericPopup _genericSmallPopupPrefab;

    [SerializeField]
    private TutorialPopup _tutorialPopupPrefab;

    [SerializeField]
    private TutorialPopup _tutorialSmallPopupPrefab;

    [SerializeField]
    private LevelUpPopup _levelUpPopupPrefab;

    [SerializeField]
    private YesNoModal _yesNoModalPrefab;

    [SerializeField]
    private QuantityModal _quantityModalPrefab;

    [SerializeField]
    private QuestCompletePopup _questCompletePopupPrefab;

    [SerializeField]
    private ActionSmallPopup _actionSmallPopupPrefab;

    /// <summary>
    /// True from openPopup until a close event arrives; since the events are static, a close from
    /// any Popup or Modal in the scene clears it, including ones this manager did not open.
    /// </summary>
    private bool _popupOpened;

    /// <summary>
    /// Entries waiting while one is shown; each close event opens exactly one of them.
    /// </summary>
    private Queue<QueuedPopup> _queue = new Queue<QueuedPopup>( );

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the static events from calling into a
    /// disabled or destroyed manager. Closes that happen while disabled are not seen, so
    /// _popupOpened stays true and later Add calls only queue.
    /// </summary>
    private void OnEnable( )
    {
        Popup.OnPopupClosed += popupClosed;
        Modal.OnModalClosed += popupClosed;
    }

    private void OnDisable( )
    {
        Popup.OnPopupClosed -= popupClosed;
        Modal.OnModalClosed -= popupClosed;
    }

    /// <summary>
    /// openPopup gives the level-up popup only the description and the extra info, not the stored
    /// title.
    /// </summary>
    public void AddLevelUpPopup( string description, string extraInfo )
    {
        var queuedPopup = new QueuedPopup( PopupType.LevelUpPopup, "Level UP", description, extraInfo, null );
        addPopup( queuedPopup );
    }

    public void AddGenericPopup(
        string title,
        string description,
        [CanBeNull] UnityAction<object, object> onConfirmAction = null )
    {
        var queuedPopup = new QueuedPopup( PopupType.GenericPopup, title, description, null,
            onConfirmAction: onConfirmAction );
        addPopup( queuedPopup );
    }

    public void AddGenericSmallPopup(
        string title,
        string description,
        [CanBeNull] UnityAction<object, object> onConfirmAction = null )
    {
        var queuedPopup = new QueuedPopup(
            PopupType.GenericSmallPopup,
            title,
            description,
            null,
            onConfirmAction: onConfirmAction
        );

        addPopup( queuedPopup );
    }

    public void AddTutorialPopup( string title, string description )
    {
        var queuedPopup = new QueuedPopup( PopupType.TutorialPopup, title, description, null, null );
        addPopup( queuedPopup );
    }

    public void AddTutorialSmallPopup( string title, string description )
    {
        var queuedPopup = new QueuedPopup( PopupType.TutorialSmallPopup, title, description, null, null );
        addPopup( queuedPopup );
    }

    public void AddYesNoModal(
        [CanBeNull] UnityAction<object, object> onConfirmAction,
        string title,
        string description,
        string extraInfo,
        [CanBeNull] UnityAction<object, object> onRejectAction = null )
    {
        var queuedPopup =
            new QueuedPopup( PopupType.YesNoModal, title, description, extraInfo, onConfirmAction, onRejectAction );

        addPopup( queuedPopup );
    }

    public void AddQuantityModal(
        [CanBeNull] UnityAction<object, object> onConfirmAction,
        string title,
        string description,
        int totalQuantity
    )
    {
        // totalQuantity is boxed into extraInfo and unboxed with an (int) cast when the modal
        // opens.
        var queuedPopup = new QueuedPopup(
            PopupType.QuantityModal,
            title,
            description,
            totalQuantity,
            onConfirmAction
        );

        addPopup( queuedPopup );
    }

    /// <summary>
    /// The button title travels as extraInfo; openPopup puts it back into ActionSmallPopup's
    /// argument order of title, button title, description.
    /// </summary>
    public void AddActionSmallPopup(
        string title,
        string actionButtonTitle,
        string description,
        [CanBeNull] UnityAction<object, object> onConfirmAction
    )
    {
        var queuedPopup = new QueuedPopup(
            PopupType.ActionSmallPopup,
            title,
            description,
            actionButtonTitle,
            onConfirmAction
        );

        addPopup( queuedPopup );
    }

    public void AddQuestCompletePopup(
        string questTitle,
        string rewardsText,
        [CanBeNull] Sprite rewardSprite,
        [CanBeNull] UnityAction<object, object> onConfirmAction = null )
    {
        // The quest fields go both into the entry's title and description and into
        // QuestRewardData; openPopup reads only the QuestRewardData copy, which also carries the
        // sprite.
        var rewardData = new QuestRewardData
        {
            questTitle = questTitle,
            rewardsText = rewardsText,
            rewardSprite = rewardSprite
        };

        var queuedPopup = new QueuedPopup(
            PopupType.QuestCompletePopup,
            questTitle,
            rewardsText,
            rewardData,
            onConfirmAction
        );

        addPopup( queuedPopup );
    }


    /// <summary>
    /// Example: with one popup showing, two Add calls queue A and then B; the first close opens A
    /// and the next opens B.
    /// </summary>
    private void addPopup( QueuedPopup queuedPopup )
    {
        if ( !_popupOpened )
        {
            openPopup( queuedPopup );

            return;
        }


        _queue.Enqueue( queuedPopup );
    }

    private void openPopup( QueuedPopup queuedPopup )
    {
        // Each case casts _extraInfo to the type its Add method stored; a mismatched string or int
        // throws InvalidCastException, and the as cast for quest data yields null.
        switch ( queuedPopup._popupType )
        {
            case PopupType.GenericPopup:
                var genericPopup = Instantiate( _genericPopupPrefab, transform );
                genericPopup.Initialize( queuedPopup._title, queuedPopup._description, queuedPopup._onConfirmAction );
                break;

            case PopupType.GenericSmallPopup:
                var genericSmallPopup = Instantiate( _genericSmallPopupPrefab, transform );
                genericSmallPopup.Initialize( queuedPopup._title, queuedPopup._description,
                    queuedPopup._onConfirmAction );
                break;

            case PopupType.TutorialPopup:
                var tutorialPopup = Instantiate( _tutorialPopupPrefab, transform );
                tutorialPopup.Initialize( queuedPopup._title, queuedPopup._description );
                break;

            case PopupType.TutorialSmallPopup:
                var tutorialSmallPopup = Instantiate( _tutorialSmallPopupPrefab, transform );
                tutorialSmallPopup.Initialize( queuedPopup._title, queuedPopup._description );
                break;

            case PopupType.LevelUpPopup:
                var levelUpPopup = Instantiate( _levelUpPopupPrefab, transform );
                levelUpPopup.Initialize( queuedPopup._description, ( string )queuedPopup._extraInfo );
                break;

            case PopupType.YesNoModal:
                var yesNoModal = Instantiate( _yesNoModalPrefab, transform );
                yesNoModal.Initialize(
                    queuedPopup._onConfirmAction,
                    queuedPopup._title,
                    queuedPopup._description,
                    ( string )queuedPopup._extraInfo,
                    queuedPopup._onRejectAction
                );

                break;

            case PopupType.QuantityModal:
                var quantityModal = Instantiate( _quantityModalPrefab, transform );

                quantityModal.Initialize(
                    queuedPopup._onConfirmAction,
                    queuedPopup._title,
                    queuedPopup._description,
                    ( int )queuedPopup._extraInfo
                );

                break;

            case PopupType.QuestCompletePopup:

                var questCompletePopup = Instantiate( _questCompletePopupPrefab, transform );
                var rewardData = queuedPopup._extraInfo as QuestRewardData;
                questCompletePopup.Initialize( rewardData.questTitle, rewardData.rewardsText, rewardData.rewardSprite,
                    queuedPopup._onConfirmAction );

                break;

            case PopupType.ActionSmallPopup:

                var actionSmallPopup = Instantiate( _actionSmallPopupPrefab, transform );

                actionSmallPopup.Initialize(
                    queuedPopup._title,
                    ( string )queuedPopup._extraInfo,
                    queuedPopup._description,
                    queuedPopup._onConfirmAction
                );

                break;
        }


        // Set for every entry, so nothing else opens until a close event arrives.
        _popupOpened = true;

        Debug.Log( "PopupManager: Popup opened" );
    }

    /// <summary>
    /// Clears the flag before dequeuing so that openPopup can set it again; with an empty queue the
    /// manager stays idle until the next Add opens an entry directly.
    /// </summary>
    private void popupClosed( )
    {
        _popupOpened = false;
        Debug.Log( "PopupManager: Popup closed" );

        if ( _queue.Count > 0 )
        {
            openPopup( _queue.Dequeue( ) );
        }
    }
}
