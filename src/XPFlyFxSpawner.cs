using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that turns an XP gain at a world position into floating "+N XP" text flying along an
/// arc to the hero stats panel, then destroys it.
/// </summary>
public class XPFlyFxSpawner : MonoBehaviour
{
    public static XPFlyFxSpawner Instance { get; private set; }

    [Header("Flight")]
    [SerializeField] private float duration = 0.8f;       // seconds of travel
    [SerializeField] private Vector2 controlOffset = new Vector2(160f, 300f); // arc control point offset (UI space)
    [SerializeField] private float extraRiseBoost = 80f;  // optional vertical lift mid-flight
    [SerializeField] private Vector2 scaleStartEnd = new Vector2(1.2f, 2f);

    [Header("Text Appearance")]
    [SerializeField] private Color textColor = new Color(0.3f, 0.6f, 1f);
    [SerializeField] private int fontSize = 32;

    [Header("References")]
    [SerializeField] private Canvas uiCanvas;              // Screen Space – Overlay preferred
    [SerializeField] private RectTransform heroStatsPanel; // Panel where we “drop” the XP (target)
    [SerializeField] private TMP_FontAsset font;

    [Header("Sound")]
    [SerializeField] private AudioClip arriveSound;        // Optional sound when text reaches destination

    [Header("Fallback (if heroStatsPanel is not assigned)")]
    [Tooltip("If heroStatsPanel is null, fly toward (x, Screen.height - y).")]
    [SerializeField] private Vector2 fallbackOffsetFromTopLeft = new Vector2(100f, 100f);

    private Camera mainCamera;

    private void Awake()
    {
        // Only the first instance survives; a later duplicate destroys its whole GameObject and
        // skips the rest of Awake.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Prefer Camera.main to avoid Find every call
        mainCamera = Camera.main;

        // Verify UI canvas
        if (uiCanvas == null)
        {
            uiCanvas = GetComponentInChildren<Canvas>();
        }
        if (uiCanvas == null)
        {
            Debug.LogWarning("[XPFlyFxSpawner] uiCanvas is not assigned and could not be found.");
        }
    }

    public void Fly(int xpAmount, Vector3 worldPosition)
    {
        Debug.Log($"[XPFlyFxSpawner] Fly called with {xpAmount} XP from position {worldPosition}");
        // Zero or negative amounts are rejected before any UI object is created.
        if (xpAmount <= 0)
        {
            Debug.LogWarning("[XPFlyFxSpawner] Cannot fly XP - amount is 0 or negative");
            return;
        }
        if (uiCanvas == null)
        {
            Debug.LogWarning("[XPFlyFxSpawner] Cannot fly XP - uiCanvas is null");
            return;
        }
        // Camera.main can be null at Awake depending on scene load order, so it is looked up once
        // more here.
        if (mainCamera == null)
        {
            // last-ditch attempt in case Camera.main was null at Awake in editor play order
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                Debug.LogWarning("[XPFlyFxSpawner] Cannot fly XP - Camera.main is null");
                return;
            }
        }

        SpawnFlyingXP(xpAmount, worldPosition);
    }

    private void SpawnFlyingXP(int xpAmount, Vector3 worldPosition)
    {
        // Compute screen start and target points
        Vector2 startScreen = mainCamera.WorldToScreenPoint(worldPosition);
        // Target is computed once at spawn, so the text does not follow the panel if it moves
        // mid-flight.
        Vector2 endScreen = GetHeroStatsTargetScreenPoint();

        // Create UI text object
        GameObject fxObj = new GameObject("FlyXPFx", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        // worldPositionStays false keeps the new object's local transform instead of converting it
        // into canvas space.
        fxObj.transform.SetParent(uiCanvas.transform, false);

        // Initial position (start at the monster)
        RectTransform rt = fxObj.GetComponent<RectTransform>();
        // Setting the world position directly with a screen point only matches the screen under a
        // Screen Space Overlay canvas.
        rt.position = startScreen;

        // TMP setup
        TextMeshProUGUI xpText = fxObj.GetComponent<TextMeshProUGUI>();
        xpText.text = $"+{xpAmount} XP";
        xpText.fontSize = fontSize;
        xpText.color = textColor;
        xpText.alignment = TextAlignmentOptions.Center;
        // Not a raycast target, so the flying text never blocks clicks on the UI beneath it.
        xpText.raycastTarget = false;
        xpText.enableAutoSizing = false;
        if (font != null)
        {
            xpText.font = font; // use provided TMP font asset
        }
        xpText.outlineWidth = 0.2f;
        xpText.outlineColor = new Color(0f, 0f, 0f, 0.8f);

        // Kick off flight
        StartCoroutine(AnimateFlyAndDestroy(rt, startScreen, endScreen));
    }

    private Vector2 GetHeroStatsTargetScreenPoint()
    {
        if (heroStatsPanel != null)
        {
            // Overlay canvases must pass a null camera to RectTransformUtility; other modes use
            // the canvas camera.
            Camera cam = (uiCanvas != null && uiCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
                ? uiCanvas.worldCamera
                : null; // null camera for Overlay mode
            Vector3 world = heroStatsPanel.position;               // works for world-space panels
            return RectTransformUtility.WorldToScreenPoint(cam, world);
        }
        // Fallback: top-left-ish point inverted to Unity’s bottom-left origin
        return new Vector2(fallbackOffsetFromTopLeft.x, Screen.height - fallbackOffsetFromTopLeft.y);
    }

    private IEnumerator AnimateFlyAndDestroy(RectTransform rt, Vector2 start, Vector2 end)
    {
        float elapsed = 0f;

        // Arc always bends to the same side; keep it readable
        float sideSign = 1f;                 // left(-1) or right(+1)
        // With sideSign fixed at 1, the control point is always up and to the right of the start,
        // e.g. start (400,200) gives control (560,500).
        Vector2 control = start + new Vector2(controlOffset.x * sideSign, controlOffset.y);

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // Quadratic bezier
            Vector2 pos = QuadraticBezier(start, control, end, t);

            // Optional vertical lift in the middle for juice
            pos.y += extraRiseBoost * t * (1f - t);

            rt.position = pos;

            // Scale lerp
            float scaleT = Mathf.SmoothStep(0f, 1f, t);
            float scale = Mathf.Lerp(scaleStartEnd.x, scaleStartEnd.y, scaleT);
            rt.localScale = new Vector3(scale, scale, 1f);

            // Fade near the end
            if (t > 0.7f)
            {
                // Maps t from 0.7..1 onto 0..1, e.g. t 0.85 gives fadeT 0.5 and alpha 0.5.
                float fadeT = (t - 0.7f) / 0.3f;
                TextMeshProUGUI xpText = rt.GetComponent<TextMeshProUGUI>();
                if (xpText != null)
                {
                    Color c = xpText.color;
                    c.a = Mathf.Lerp(1f, 0f, fadeT);
                    xpText.color = c;
                }
            }

            yield return null;
        }

        // Snaps exactly onto the target, since the last frame can stop short of t = 1.
        rt.position = end;

        // Optional: play a soft arrival sound before removing
        if (AdHocSoundPlayer.Instance != null && arriveSound != null)
        {
            AdHocSoundPlayer.Instance.PlaySound(arriveSound, 1, 0f);
        }

        Destroy(rt.gameObject);
    }

    /// <summary>
    /// Standard quadratic Bezier: start at t 0, end at t 1, pulled toward b in between.
    /// </summary>
    private static Vector2 QuadraticBezier(Vector2 a, Vector2 b, Vector2 c, float t)
    {
        float u = 1f - t;
        return (u * u) * a + 2f * u * t * b + t * t * c;
    }
}
