using System.Collections;
using UnityEngine;

/// <summary>
/// Health bar over an enemy, added at run time by NPCdynamic, so it builds its own visuals: a
/// background sprite and a fill sprite whose width follows current / max health. Hidden until Show.
/// </summary>
public class EnemyHealthBar : MonoBehaviour
{
    private static readonly Vector3 Offset = new Vector3(0f, 1.2f, 0f); // above the enemy's head
    private const float Width = 0.8f;
    private const float Height = 0.1f;

    private GameObject _bar;
    private Transform _fill;
    private int _maxHealth = 1;
    private Coroutine _hideCoroutine;

    private void Awake()
    {
        _bar = new GameObject("HealthBar");
        _bar.transform.SetParent(transform, false);

        GameObject background = new GameObject("Background", typeof(SpriteRenderer));
        background.transform.SetParent(_bar.transform, false);
        background.transform.localScale = new Vector3(Width, Height, 1f);
        background.GetComponent<SpriteRenderer>().color = Color.black;

        GameObject fill = new GameObject("Fill", typeof(SpriteRenderer));
        fill.transform.SetParent(_bar.transform, false);
        SpriteRenderer fillRenderer = fill.GetComponent<SpriteRenderer>();
        fillRenderer.color = new Color(0.8f, 0f, 0f);
        fillRenderer.sortingOrder = 1; // over the background
        _fill = fill.transform;

        _bar.SetActive(false);
    }

    /// <summary>
    /// Places the bar above target and shows current / max; cancels a scheduled hide.
    /// </summary>
    public void Show(Transform target, int current, int max)
    {
        StopScheduledHide();
        _bar.transform.position = target.position + Offset;
        _maxHealth = Mathf.Max(max, 1);
        UpdateHealth(current);
        _bar.SetActive(true);
    }

    public void UpdateHealth(int health)
    {
        float ratio = Mathf.Clamp01((float)health / _maxHealth);
        // The fill shrinks towards the bar's left edge, e.g. half health is half as wide and
        // shifted left by a quarter of the bar.
        _fill.localScale = new Vector3(Width * ratio, Height, 1f);
        _fill.localPosition = new Vector3(-Width * (1f - ratio) * 0.5f, 0f, 0f);
    }

    public void Hide()
    {
        StopScheduledHide();
        _bar.SetActive(false);
    }

    /// <summary>
    /// Hides the bar after the given seconds unless Show or Hide comes first.
    /// </summary>
    public void ScheduleHide(float seconds)
    {
        StopScheduledHide();
        _hideCoroutine = StartCoroutine(HideAfter(seconds));
    }

    private IEnumerator HideAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _hideCoroutine = null;
        _bar.SetActive(false);
    }

    private void StopScheduledHide()
    {
        if (_hideCoroutine != null)
        {
            StopCoroutine(_hideCoroutine);
            _hideCoroutine = null;
        }
    }
}
