/*
 * Makes a race icon grow while the pointer is over it and shrink back afterwards, and plays hover
 * and click sounds. On a click it reports its own object name to the RaceChoice above it as the
 * chosen race.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RaceChoiceRace : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private AudioSource _clickSound;
    private AudioSource _hoverSound;

    public float hoverScaleFactor = 1.1f; // Scale factor when hovering
    public float hoverSpeed = 5f; // Speed of scale-up/down animation
    private Vector3 originalScale; // Store the original scale
    private bool isHovered = false; // Whether the mouse is hovering

    public void Awake()
    {
        _clickSound = GetComponent<AudioSource>();

        // The hover sound is the parent's AudioSource, so all sibling icons share it and each
        // one's Awake sets its volume.
        _hoverSound = transform.parent.GetComponent<AudioSource>();
        _hoverSound.volume = 0.2f;
    }

    void Start()
    {
        originalScale = transform.localScale; // Store the original scale
    }

    void Update()
    {
        if (isHovered)
        {
            // Each frame covers a fraction hoverSpeed * deltaTime of the remaining gap; at 60 fps
            // that is 5/60 ≈ 0.083, so the scale eases toward 1.1 times the original.
            transform.localScale = Vector3.Lerp(transform.localScale, originalScale * hoverScaleFactor, hoverSpeed * Time.deltaTime);
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, originalScale, hoverSpeed * Time.deltaTime);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        _hoverSound.Play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        _clickSound.Play();
        var parent = GetComponentInParent<RaceChoice>();
        if (parent != null) {
            parent.RaceChosen(this.gameObject.name);
        }
    }
}
