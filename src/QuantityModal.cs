/*
 * Quantity picker modal. Initialize sets the texts, wires three choice buttons and a close button,
 * and starts the Modal scale-in. Each choice closes the modal, then calls onAction with the chosen
 * amount and a fixed code for that button.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuantityModal : Modal
{
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button singleButton;

    [SerializeField]
    private Button halfButton;

    [SerializeField]
    private Button allButton;

    public void Close( )
    {
        goalScale = 0;
    }

    public void Initialize(
        [CanBeNull] UnityAction<object, object> onAction,
        string title,
        string description,
        int quantity )
    {
        _title.text = title;
        _description.text = description;

        closeButton.onClick.AddListener( Close );

        singleButton.onClick.AddListener( Close );
        // Close is added first, so goalScale is already 0 when onAction runs.
        singleButton.onClick.AddListener( ( ) => onAction?.Invoke( 1, 11 ) );

        // Integer division: a quantity of 7 shows and passes 3, and a quantity of 1 shows and
        // passes 0.
        halfButton.GetComponentInChildren<TextMeshProUGUI>( ).text = ( quantity / 2 ).ToString( );
        halfButton.onClick.AddListener( Close );
        halfButton.onClick.AddListener( ( ) => onAction?.Invoke( quantity / 2, 12 ) );

        allButton.GetComponentInChildren<TextMeshProUGUI>( ).text = quantity.ToString( );
        allButton.onClick.AddListener( Close );
        allButton.onClick.AddListener( ( ) => onAction?.Invoke( quantity, 13 ) );


        scale = 0;
        goalScale = 1;
        transform.localScale = new Vector3( scale, scale, scale );
    }
}
