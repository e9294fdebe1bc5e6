/// <summary>
/// One value per popup prefab that PopupManager can queue.
/// </summary>
public enum PopupType
{
    GenericPopup,
    GenericSmallPopup,
    TutorialPopup,
    TutorialSmallPopup,
    LevelUpPopup,
    YesNoModal,
    QuantityModal,
    QuestCompletePopup,
    ActionSmallPopup
}
