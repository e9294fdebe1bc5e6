/*
 * Confirmation modal: Initialize fills the title, description and extra text and starts the Modal
 * scale-in. It wires Yes and No to close the modal and then call the matching callback with two
 * nulls.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class YesNoModal : Modal
{
    [SerializeField]
    private Button _YesButton;

    [SerializeField]
    private Button _NoButton;

    [SerializeField]
    private TextMeshProUGUI _extraInfo;


    // Start is called before the first frame update
    private void Start( )
    {
    }

    public void Close( )
    {
        goalScale = 0;
    }

    public void Initialize(
        [CanBeNull] UnityAction<object, object> onConfirmAction,
        string title,
        string description,
        string extraInfo,
        [CanBeNull] UnityAction<object, object> onRejectAction = null )
    {
        _title.text = title;
        _description.text = description;
        _extraInfo.text = extraInfo;

        _YesButton.onClick.AddListener( Close );
        _YesButton.onClick.AddListener( ( ) => onConfirmAction?.Invoke( null, null ) );

        // No always closes the modal; the reject listener is added only when a callback is given.
        _NoButton.onClick.AddListener( Close );

        if ( onRejectAction != null )
        {
            _NoButton.onClick.AddListener( ( ) => onRejectAction( null, null ) );
        }

        scale = 0;
        goalScale = 1;
        transform.localScale = new Vector3( scale, scale, scale );
    }
}
