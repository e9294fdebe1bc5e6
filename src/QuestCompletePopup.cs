/*
 * Quest completion popup: it shows the quest title and rewards text and shows the reward image
 * only when a sprite is given. Pressing the close button calls onConfirmAction with two nulls;
 * Initialize ends by starting the scale-in.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestCompletePopup : Popup
{
    [SerializeField]
    private TextMeshProUGUI _questTitle;

    [SerializeField]
    private TextMeshProUGUI _rewardsText;

    [SerializeField]
    private Image _rewardImage;

    public void Initialize(
        string questTitle,
        string rewardsText,
        [CanBeNull] Sprite rewardSprite = null,
        [CanBeNull] UnityAction<object, object> onConfirmAction = null )
    {
        _questTitle.text = questTitle;
        _rewardsText.text = rewardsText;

        if ( _rewardImage != null )
        {
            _rewardImage.gameObject.SetActive( rewardSprite != null );

            if ( rewardSprite != null )
            {
                _rewardImage.sprite = rewardSprite;
            }
        }

        // When called right after instantiation, this is added before Popup.Start adds Close, so
        // the callback runs first.
        _CloseButton.onClick.AddListener( ( ) => onConfirmAction?.Invoke( null, null ) );

        Initialize( );
    }
}
