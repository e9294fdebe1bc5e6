/*
 * Base for popups that grow from zero on Initialize and shrink away on Close, animated in Update
 * the same way as Modal. Once fully shrunk they raise the static OnPopupClosed and destroy
 * themselves. Start wires the close button to Close.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    [SerializeField]
    protected Button _CloseButton;

    [SerializeField]
    private float scaleSpeed = 3;

    [SerializeField]
    private float goalScale = 1;

    [SerializeField]
    private AnimationCurve _animationCurveOpen;

    [SerializeField]
    private AnimationCurve _animationCurveClose;

    [SerializeField]
    private float scale;

    public static event PopupClose OnPopupClosed;

    public delegate void PopupClose( );

    private void Start( )
    {
        // When a popup is instantiated and initialized in the same frame, this runs after
        // Initialize, so listeners a subclass adds there fire before Close.
        initializeCloseButton( );
    }

    private void initializeCloseButton( )
    {
        _CloseButton.onClick.AddListener( Close );
    }

    private void Update( )
    {
        if ( gameObject.activeSelf )
        {
            scale = Mathf.MoveTowards( scale, goalScale, scaleSpeed * Time.deltaTime );

            if ( goalScale == 0 )
            {
                transform.localScale = Vector3.Lerp(
                    new Vector3( scale, scale, scale ),
                    new Vector3( goalScale, goalScale, goalScale ),
                    _animationCurveClose.Evaluate( scale )
                );
            }
            else
            {
                // Vector3.Lerp clamps its weight to 0–1; e.g. scale 0.5 with a curve value of 0.4
                // gives a displayed size of 0.5 + 0.5 × 0.4 = 0.7.
                transform.localScale = Vector3.Lerp(
                    new Vector3( scale, scale, scale ),
                    new Vector3( goalScale, goalScale, goalScale ),
                    _animationCurveOpen.Evaluate( scale )
                );
            }

            // OnPopupClosed is raised before Destroy, so an enabled PopupManager opens the next
            // queued popup.
            if ( goalScale == 0 && transform.localScale == new Vector3( goalScale, goalScale, goalScale ) )
            {
                OnPopupClosed?.Invoke( );
                Destroy( gameObject );
            }
        }
    }

    /// <summary>
    /// Must be called after instantiation; until then scale and goalScale keep their serialized
    /// values.
    /// </summary>
    public void Initialize( )
    {
        scale = 0;
        goalScale = 1;
        transform.localScale = new Vector3( scale, scale, scale );
    }

    public void Close( )
    {
        goalScale = 0;
    }
}
