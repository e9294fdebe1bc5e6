/*
 * Full-screen click catcher for a quest dialog. A click anywhere on it raises OnOverlayClicked,
 * and the close button raises OnCloseButtonClicked, so the owning dialog decides what each click
 * does. Awake fills unset references from the same GameObject, makes the background image a
 * raycast target, wires the button and starts hidden. Visibility is driven through the CanvasGroup
 * rather than by deactivating the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuestDialogOverlay : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Button closeButton;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image backgroundImage;

    public event System.Action OnOverlayClicked;
    public event System.Action OnCloseButtonClicked;

    private void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Ensure the background image can receive raycasts for click detection
        if (backgroundImage == null)
        {
            backgroundImage = GetComponent<Image>();
        }

        // Clicks reach OnPointerClick only through a graphic that a raycast can hit, which is why
        // raycastTarget is forced on.
        if (backgroundImage != null)
        {
            backgroundImage.raycastTarget = true;
            Debug.Log("[QuestDialogOverlay] Background image raycastTarget set to true");
        }
        else
        {
            Debug.LogWarning("[QuestDialogOverlay] No Image component found! Add an Image component to receive clicks.");
        }

        // Set up close button listener
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(HandleCloseButtonClick);
        }

        // Check for EventSystem
        if (EventSystem.current == null)
        {
            Debug.LogError("[QuestDialogOverlay] No EventSystem found in scene! UI events won't work.");
        }

        Hide();
    }

    private void OnDestroy()
    {
        if (closeButton != null)
        {
            // Pairs with the AddListener in Awake, so the button keeps no callback into a
            // destroyed overlay.
            closeButton.onClick.RemoveListener(HandleCloseButtonClick);
        }
    }

    public void Show()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
        gameObject.SetActive(true);
        Debug.Log("[QuestDialogOverlay] Overlay shown");
    }

    /// <summary>
    /// Hide leaves the GameObject active and relies on the CanvasGroup; with none assigned or
    /// found, it changes nothing visible.
    /// </summary>
    public void Hide()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        Debug.Log("[QuestDialogOverlay] Overlay hidden");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log($"[QuestDialogOverlay] OnPointerClick triggered! GameObject: {eventData.pointerCurrentRaycast.gameObject?.name}");

        // Check if click was directly on the close button - if so, let the button handle it
        if (closeButton != null && eventData.pointerCurrentRaycast.gameObject == closeButton.gameObject)
        {
            Debug.Log("[QuestDialogOverlay] Click was on close button, ignoring");
            return;
        }

        Debug.Log("[QuestDialogOverlay] Overlay clicked - attempting to progress dialog");
        OnOverlayClicked?.Invoke();
    }

    private void HandleCloseButtonClick()
    {
        Debug.Log("[QuestDialogOverlay] Close button clicked");
        OnCloseButtonClicked?.Invoke();
    }
}
