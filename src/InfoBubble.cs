/*
 * Shows one timed message bubble on a CanvasGroup. Each Show call sets the text and picks a sprite
 * and background colour for the message type. It then restarts a single coroutine that fades in,
 * waits for a duration or a click, fades out and hides. Real or simulated clicks only set a skip
 * flag, which the waiting loop reads, and raise OnClicked for listeners. A Show call while a
 * bubble is up replaces it, because the running coroutine is stopped first; Hide stops it with no
 * fade.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class InfoBubble : MonoBehaviour, IPointerClickHandler
{
    public enum MessageType
    {
        Info,
        Warning,
        Error,
        Dialog,
        PlayerDialog
    }

    private Image _backgroundImage;

    [SerializeField]
    private TextMeshProUGUI _infoText;

    [SerializeField]
    private Sprite _infoSprite;

    [SerializeField]
    private Sprite _warningSprite;

    [SerializeField]
    private Sprite _errorSprite;

    [SerializeField]
    private Color _infoColor;

    [SerializeField]
    private Color _warningColor;

    [SerializeField]
    private Color _errorColor;

    [SerializeField]
    private Color _dialogColor = new Color(0.2f, 0.8f, 0.3f);

    [SerializeField]
    private Color _playerDialogColor = new Color(0.3f, 0.5f, 0.9f);

    /// <summary>
    /// Seconds the bubble stays fully visible when no duration is passed; with both 0.5 s fades, a
    /// default bubble lasts about 3 s on screen.
    /// </summary>
    public float _defaultDisplayDuration = 2f;

    private float _fadeDuration = 0.5f;

    /// <summary>
    /// Per-call duration; null falls back to _defaultDisplayDuration. It is cleared after the
    /// fade-out and in Hide.
    /// </summary>
    private float? _overrideDisplayDuration;

    /// <summary>
    /// Set by clicks and cleared only when a bubble starts or by Hide, so a click during the
    /// fade-in is kept and ends the wait as soon as it begins.
    /// </summary>
    private bool _skipRequested = false;

    private CanvasGroup _canvasGroup;

    public event Action OnClicked;

    private void Awake( )
    {
        _canvasGroup = GetComponent<CanvasGroup>( );

        // Overrides any Inspector value with the first TextMeshProUGUI found on this object or its
        // children.
        _infoText = GetComponentInChildren<TextMeshProUGUI>( );

        _backgroundImage = GetComponent<Image>( );

        if ( _canvasGroup != null )
        {
            UIHelper.Hide( _canvasGroup );
        }

        if ( _backgroundImage != null )
        {
            _backgroundImage.raycastTarget = true;
        }

        if ( _infoText == null )
        {
            Debug.LogWarning( "TextMeshProUGUI component not assigned." );
        }
    }

    public void ShowInfo( string message, float? displayDuration = null ) =>
        ShowBubble( message, MessageType.Info, displayDuration );

    public void ShowWarning( string message, float? displayDuration = null ) =>
        ShowBubble( message, MessageType.Warning, displayDuration );

    public void ShowDialog( string message, float? displayDuration = null ) =>
        ShowBubble( message, MessageType.Dialog, displayDuration );

    public void ShowPlayerDialog( string message, float? displayDuration = null ) =>
        ShowBubble( message, MessageType.PlayerDialog, displayDuration );

    public void ShowBubble( string message, MessageType messageType, float? displayDuration = null )
    {
        _infoText.text = message;
        _overrideDisplayDuration = displayDuration;

        // Dialog and PlayerDialog reuse the info sprite and differ only in colour; Error is
        // reachable only through ShowBubble, since it has no shortcut method.
        switch ( messageType )
        {
            case MessageType.Info:
                _backgroundImage.sprite = _infoSprite;
                _backgroundImage.color = _infoColor;
                break;
            case MessageType.Warning:
                _backgroundImage.sprite = _warningSprite;
                _backgroundImage.color = _warningColor;
                break;
            case MessageType.Error:
                _backgroundImage.sprite = _errorSprite;
                _backgroundImage.color = _errorColor;
                break;
            case MessageType.Dialog:
                _backgroundImage.sprite = _infoSprite;
                _backgroundImage.color = _dialogColor;
                break;
            case MessageType.PlayerDialog:
                _backgroundImage.sprite = _infoSprite;
                _backgroundImage.color = _playerDialogColor;
                break;
        }

        // Without a CanvasGroup only the text and style change; no fade or timer runs.
        if ( _canvasGroup != null )
        {
            // Stopping first lets a call during a display restart from the fade-in, instead of
            // leaving two coroutines fighting over alpha.
            StopAllCoroutines( );
            _skipRequested = false;
            StartCoroutine( DisplayInfoBubble( ) );
        }
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        _skipRequested = true;
        OnClicked?.Invoke( );
    }

    public void SimulateClick( )
    {
        _skipRequested = true;
        OnClicked?.Invoke( );
    }

    private IEnumerator DisplayInfoBubble( )
    {
        UIHelper.Show( _canvasGroup );

        // Fade in
        float t = 0f;
        // Alpha follows t / _fadeDuration, e.g. 0.25 s into a 0.5 s fade gives 0.5; the last step
        // can stop short of 1, hence the assignment after the loop.
        while ( t < _fadeDuration )
        {
            _canvasGroup.alpha = Mathf.Lerp( 0f, 1f, t / _fadeDuration );
            yield return null;
            t += Time.deltaTime;
        }
        _canvasGroup.alpha = 1f;

        // Wait for either duration or skip
        float displayDuration = _overrideDisplayDuration ?? _defaultDisplayDuration;
        float elapsed = 0f;
        // A skip ends this loop on the next frame but leaves both fades at full length; a duration
        // of 0 or less skips the wait entirely.
        while ( elapsed < displayDuration && !_skipRequested )
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Fade out
        t = 0f;
        while ( t < _fadeDuration )
        {
            _canvasGroup.alpha = Mathf.Lerp( 1f, 0f, t / _fadeDuration );
            yield return null;
            t += Time.deltaTime;
        }

        UIHelper.Hide( _canvasGroup );
        _overrideDisplayDuration = null; // Reset for future calls
    }

    /// <summary>
    /// Ends a bubble at once with no fade-out, resets the per-bubble state and does not raise
    /// OnClicked.
    /// </summary>
    public void Hide( )
    {
        StopAllCoroutines( );

        if ( _canvasGroup != null )
        {
            UIHelper.Hide( _canvasGroup );
            _canvasGroup.alpha = 0f;
        }

        _overrideDisplayDuration = null;
        _skipRequested = false;
    }
}
