using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that flies a gained item's icon, with its "+N" amount, from a world position to the
/// inventory button, then destroys it.
/// </summary>
public class InventoryFlyFxSpawner : MonoBehaviour
{
    public static InventoryFlyFxSpawner Instance { get; private set; }

    [Header("Flight")]
    [SerializeField] private float duration = 0.8f;     // seconds of travel
    [SerializeField] private float iconSize = 48f;      // icon side in UI pixels
    [SerializeField] private Vector2 scaleStartEnd = new Vector2(1.2f, 0.5f);

    [Header("References")]
    [SerializeField] private Canvas uiCanvas;           // Screen Space – Overlay
    [SerializeField] private RectTransform inventoryTarget; // where the icon lands (inventory button)

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        if (uiCanvas == null)
        {
            uiCanvas = GetComponentInChildren<Canvas>();
        }
    }

    /// <summary>
    /// E.g. (copper ore icon, ore position, 2) flies the ore icon labelled "+2".
    /// </summary>
    public void Fly(Sprite icon, Vector3 worldPosition, int amount)
    {
        Vector2 startScreen = Camera.main.WorldToScreenPoint(worldPosition);
        // null camera for Overlay mode; the target is read once, so the icon does not follow a
        // moving panel
        Vector2 endScreen = RectTransformUtility.WorldToScreenPoint(null, inventoryTarget.position);

        // Icon
        GameObject fxObj = new GameObject("FlyItemFx", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        fxObj.transform.SetParent(uiCanvas.transform, false);
        RectTransform rt = fxObj.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(iconSize, iconSize);
        rt.position = startScreen;
        Image image = fxObj.GetComponent<Image>();
        image.sprite = icon;
        image.raycastTarget = false;

        // Amount label under the icon
        GameObject labelObj = new GameObject("Amount", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        labelObj.transform.SetParent(fxObj.transform, false);
        labelObj.transform.localPosition = new Vector3(0f, -iconSize * 0.75f, 0f);
        TextMeshProUGUI label = labelObj.GetComponent<TextMeshProUGUI>();
        label.text = "+" + amount;
        label.alignment = TextAlignmentOptions.Center;
        label.raycastTarget = false;

        StartCoroutine(AnimateFlyAndDestroy(rt, startScreen, endScreen));
    }

    private IEnumerator AnimateFlyAndDestroy(RectTransform rt, Vector2 start, Vector2 end)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            rt.position = start + (end - start) * t;
            float scale = Mathf.Lerp(scaleStartEnd.x, scaleStartEnd.y, t);
            rt.localScale = new Vector3(scale, scale, 1f);
            yield return null;
        }

        Destroy(rt.gameObject);
    }
}
