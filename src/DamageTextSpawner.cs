using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Singleton that shows floating text over a world position (damage, dodge, mining gains): a UI
/// text placed at the position's screen point that rises, fades out and is destroyed.
/// </summary>
public class DamageTextSpawner : MonoBehaviour
{
    public static DamageTextSpawner Instance { get; private set; }

    [Header("Float")]
    [SerializeField] private float duration = 1f;       // seconds until the text is destroyed
    [SerializeField] private float risePixels = 60f;    // screen distance risen over the duration
    [SerializeField] private Vector3 targetOffset = new Vector3(0f, 1f, 0f); // above a target's feet

    [Header("Text Appearance")]
    [SerializeField] private int fontSize = 28;
    [SerializeField] private int critFontSize = 40;
    [SerializeField] private Color damageColor = new Color(1f, 0.2f, 0.2f);
    [SerializeField] private Color dodgeColor = Color.white;

    [Header("References")]
    [SerializeField] private Canvas uiCanvas;           // Screen Space – Overlay
    [SerializeField] private TMP_FontAsset font;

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

    public void SpawnDamageText(int damage, GameObject target, bool isCrit)
    {
        Spawn("-" + damage, target.transform.position + targetOffset, damageColor, isCrit ? critFontSize : fontSize);
    }

    public void SpawnDodgeText(GameObject target)
    {
        Spawn("Dodge!", target.transform.position + targetOffset, dodgeColor, fontSize);
    }

    /// <summary>
    /// E.g. ("+2 Copper Ore", ore position, green) after mining.
    /// </summary>
    public void SpawnCustomText(string text, Vector3 worldPosition, Color color)
    {
        Spawn(text, worldPosition, color, fontSize);
    }

    private void Spawn(string text, Vector3 worldPosition, Color color, int size)
    {
        GameObject textObj = new GameObject("DamageText", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        textObj.transform.SetParent(uiCanvas.transform, false);

        // On an overlay canvas the world position of a UI object is its screen point.
        RectTransform rt = textObj.GetComponent<RectTransform>();
        Vector2 startScreen = Camera.main.WorldToScreenPoint(worldPosition);
        rt.position = startScreen;

        TextMeshProUGUI tmp = textObj.GetComponent<TextMeshProUGUI>();
        tmp.text = text;
        tmp.fontSize = size;
        tmp.color = color;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.raycastTarget = false;
        if (font != null)
        {
            tmp.font = font;
        }

        StartCoroutine(FloatAndDestroy(rt, tmp, startScreen));
    }

    private IEnumerator FloatAndDestroy(RectTransform rt, TextMeshProUGUI tmp, Vector2 start)
    {
        float elapsed = 0f;
        Color color = tmp.color;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            rt.position = start + new Vector2(0f, risePixels * t);
            // Fades over the second half, e.g. alpha 0.5 at t 0.75.
            color.a = t < 0.5f ? 1f : (1f - t) * 2f;
            tmp.color = color;
            yield return null;
        }

        Destroy(rt.gameObject);
    }
}
