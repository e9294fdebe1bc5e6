/*
 * Base for modal dialogs that scale in and out each frame. scale moves toward goalScale at
 * scaleSpeed per second, and the displayed size is a Lerp between scale and goalScale weighted by
 * the open or close curve. Subclasses start it by setting scale to 0 and goalScale to 1, and close
 * it by setting goalScale to 0.
 */
using TMPro;
using UnityEngine;

public class Modal : MonoBehaviour
{
    [SerializeField]
    protected float scaleSpeed = 3;

    [SerializeField]
    protected float goalScale = 1;

    [SerializeField]
    protected TextMeshProUGUI _title;

    [SerializeField]
    protected TextMeshProUGUI _description;

    [SerializeField]
    protected AnimationCurve _animationCurveOpen;

    [SerializeField]
    protected AnimationCurve _animationCurveClose;

    [SerializeField]
    protected float scale;

    public static event ModalClose OnModalClosed;

    public delegate void ModalClose( );

    private void Update( )
    {
        if ( gameObject.activeSelf )
        {
            // At the default speed of 3, scale goes from 0 to 1 in about a third of a second.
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
                transform.localScale = Vector3.Lerp(
                    new Vector3( scale, scale, scale ),
                    new Vector3( goalScale, goalScale, goalScale ),
                    _animationCurveOpen.Evaluate( scale )
                );
            }

            // Once the close reaches zero, the manager is told to show the next queued item, and
            // this object is destroyed.
            if ( goalScale == 0 && transform.localScale == new Vector3( goalScale, goalScale, goalScale ) )
            {
                OnModalClosed?.Invoke( );
                Destroy( gameObject );
            }
        }
    }
}
