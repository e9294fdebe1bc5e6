/*
 * Filter button that passes its status string and itself to a callback when clicked, and shows
 * selection by swapping its normal colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestFilterButton : MonoBehaviour
{
    private string _status;
    private Button _button;
    private Color _defaultColor;

    private void Awake( )
    {
        _button = GetComponent<Button>( );
        // Cached so SetSelected(false) can restore the original normal colour after it was
        // replaced.
        _defaultColor = _button.colors.normalColor;
    }

    public void Initialize( string status, Action<string, QuestFilterButton> onClickAction )
    {
        _status = status;

        if ( _button != null )
        {
            _button.onClick.AddListener( ( ) => onClickAction( _status, this ) );
        }
        else
        {
            Debug.LogError( "QuestFilterButton: Button component not found on " + gameObject.name );
        }
    }

    public void SetSelected( bool isSelected )
    {
        // ColorBlock is a struct, so it is copied, changed and assigned back; assigning to
        // _button.colors.normalColor directly would not compile.
        var colors = _button.colors;
        colors.normalColor = isSelected ? colors.selectedColor : _defaultColor;
        _button.colors = colors;
    }
}
